/*
 * A plain batch with public fields: three lists that start empty and a batch ID that starts at
 * zero.
 */
using System.Collections.Generic;
using System.Linq;

internal sealed class ImportBatch
{
  public List<TextPair> items = new List<TextPair>();
  public List<string> names = new List<string>();
  public List<IGrouping<string, string>> groups = new List<IGrouping<string, string>>();
  public int batchId;
}
