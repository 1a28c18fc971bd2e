/*
 * Gives the import context three source slots: a PrbcData object, a JSON object tree and a
 * ProjectModel dataset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

internal sealed partial class ImportContext {
    internal VHelper.PRBC PrbcData;

    internal Newtonsoft.Json.Linq.JObject JsonDocument;

    internal ProjectModel Dataset;
}
