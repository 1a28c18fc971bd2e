// Stand-in for GeoJSON.Net.Geometry.Position: a point in degrees, written as the GeoJSON array
// [longitude, latitude] or [longitude, latitude, altitude].
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace GeoJSON.Net.Geometry
{
    [JsonConverter(typeof(PositionConverter))]
    public class Position
    {
        public Position(double latitude, double longitude, double? altitude = null)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public double? Altitude { get; }

        private sealed class PositionConverter : JsonConverter<Position>
        {
            public override bool CanRead => false;

            public override Position ReadJson(JsonReader reader, Type objectType, Position existingValue, bool hasExistingValue, JsonSerializer serializer) =>
                throw new NotSupportedException();

            public override void WriteJson(JsonWriter writer, Position value, JsonSerializer serializer)
            {
                writer.WriteStartArray();
                writer.WriteValue(value.Longitude);
                writer.WriteValue(value.Latitude);
                if (value.Altitude.HasValue)
                    writer.WriteValue(value.Altitude.Value);
                writer.WriteEndArray();
            }
        }
    }
}
