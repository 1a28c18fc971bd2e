/*
 * One row of the 2D/3D model list in the base-data window: the model's list number, id and name,
 * with its parts for the detail grid.
 */
using System.Collections.Generic;

namespace CorridorEditor
{
    public sealed class ModelRow
    {
        private List<PartGeometry> entries;

        public int Number { get; private set; }
        public int ID { get; private set; }
        public string Name { get; private set; }

        public List<PartGeometry> GetEntries() => entries;

        public static ModelRow Create(int number, DetectorGroup model)
        {
            return new ModelRow
            {
                Number = number,
                ID = model.ID,
                Name = model.Name,
                entries = model.GetEntries()
            };
        }
    }
}
