/*
 * Builds display rows for vehicle types. FromVehicleType copies the scalar fields and turns each
 * of the three nullable distribution IDs into text by looking it up in the matching network
 * dictionary. FormatReference gives empty text for no ID and the bare ID when the ID is unknown or
 * its definition has a blank name. Otherwise it joins the ID and the name through a resource
 * format string. GetName reads the name by reflection, looking up a property whose name comes from
 * a resource string.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace VHelper
{
    /// <summary>
    /// View model value object for Vehicle Types, with distribution references resolved against the loaded network.
    /// </summary>
    public sealed class VehicleTypeRow : RowBase
    {
        public VehicleTypeRow()
        {
        }

        /// <summary>
        /// FromVehicleType leaves UsedBy and Usage at their defaults, 0 and null, for the caller to
        /// fill in.
        /// </summary>
        public int UsedBy { get; set; }

        public string Usage { get; set; }

        public int Number { get; set; }

        public int ID { get; set; }

        public string Name { get; set; }

        public string Category { get; set; }

        public string Model2D3DDistribution { get; set; }

        public string ColorDistribution { get; set; }

        public string OccupancyDistribution { get; set; }

        public int Capacity { get; set; }

        /// <summary>
        /// A null vehicleType or network throws NullReferenceException here, since their members
        /// are read without checks.
        /// </summary>
        public static VehicleTypeRow FromVehicleType(int number, VISSIMVehicleType vehicleType, VISSIMNetwork network)
        {
            return new VehicleTypeRow
            {
                Number = number,
                ID = vehicleType.ID,
                Name = vehicleType.Name,
                Category = vehicleType.Category,
                Model2D3DDistribution = FormatReference<Model2D3DDistributionDefinition>(vehicleType.Model2D3DDistributionID, network.Model2D3DDistributions),
                ColorDistribution = FormatReference<ColorDistributionDefinition>(vehicleType.ColorDistributionID, network.ColorDistributions),
                OccupancyDistribution = FormatReference<OccupancyDistributionDefinition>(vehicleType.OccupancyDistributionID, network.OccupancyDistributions),
                Capacity = vehicleType.Capacity
            };
        }

        /// <summary>
        /// Null gives empty text and an unknown ID gives the number alone. A found definition whose
        /// name is blank also falls back to the number.
        /// </summary>
        private static string FormatReference<T>(int? id, IDictionary<int, T> items)
        {
            if (!id.HasValue)
            {
                return string.Empty;
            }
            if (!items.TryGetValue(id.Value, out T item))
            {
                return id.Value.ToString();
            }
            string name = GetName(item);
            // The format string receives the ID as argument 0 and the name as argument 1.
            return string.IsNullOrWhiteSpace(name) ? id.Value.ToString() : string.Format(ResourceStrings.GetString(752328667), id.Value, name);
        }

        private static string GetName<T>(T item)
        {
            // Looks up the property on the compile-time type T, not on the runtime type of item.
            PropertyInfo property = typeof(T).GetProperty(ResourceStrings.GetString(752229052));
            // Gives null when the property is missing or does not hold a string. FormatReference
            // then falls back to the ID.
            return property == null ? null : property.GetValue(item) as string;
        }
    }
}
