// Stands in for the gauges a user has at hand: the file gauges.json (in the data folder) that names each simulated
// gauge, the protocol it speaks, the live readings it takes and the batches it holds. This file reads it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GaugeSimulation
{
    /// <summary>
    /// The contents of gauges.json.
    /// </summary>
    public sealed class GaugesFile
    {
        public List<GaugeConfig> Gauges { get; set; } = new List<GaugeConfig>();

        public static JsonSerializerOptions Options { get; } = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals,
        };

        public static GaugesFile Load(string path)
        {
            return Parse(File.ReadAllText(path));
        }

        public static GaugesFile Parse(string json)
        {
            var file = JsonSerializer.Deserialize<GaugesFile>(json, Options) ?? new GaugesFile();
            file.Gauges ??= new List<GaugeConfig>();
            foreach (var gauge in file.Gauges)
            {
                if (string.IsNullOrEmpty(gauge.Name))
                {
                    throw new InvalidDataException("gauges.json: a gauge without a name");
                }
                if (string.IsNullOrEmpty(gauge.Kind))
                {
                    throw new InvalidDataException($"gauges.json: gauge {gauge.Name} has no kind");
                }
            }
            return file;
        }
    }

    /// <summary>
    /// One gauge: the name it gives in discovery, the protocol it speaks (Kind), its Bluetooth address (made from the
    /// name when left out), its build, its live readings and its stored batches. Kind-specific settings are kept in
    /// Extra.
    /// </summary>
    public sealed class GaugeConfig
    {
        public string Name { get; set; }

        public string Kind { get; set; }

        public string Address { get; set; }

        /// <summary>
        /// The build (a name of the kind's builds, or a number); the kind's batch-keeping build when left out.
        /// </summary>
        public JsonElement? Build { get; set; }

        public LiveConfig Live { get; set; } = new LiveConfig();

        public List<BatchConfig> Batches { get; set; } = new List<BatchConfig>();

        [JsonExtensionData]
        public Dictionary<string, JsonElement> Extra { get; set; } = new Dictionary<string, JsonElement>();
    }

    /// <summary>
    /// The readings the gauge takes while connected: the first StartMs after the connection opens, then one each
    /// EveryMs (all at once when EveryMs is 0); with Repeat the list starts again after the last one.
    /// </summary>
    public sealed class LiveConfig
    {
        public int StartMs { get; set; } = 1000;

        public int EveryMs { get; set; } = 1000;

        public bool Repeat { get; set; }

        public List<ReadingConfig> Readings { get; set; } = new List<ReadingConfig>();

        /// <summary>
        /// The readings due at a time after the connection opened: their number (counting repeats).
        /// </summary>
        public int DueCount(TimeSpan sinceConnect)
        {
            if (Readings == null || Readings.Count == 0 || sinceConnect.TotalMilliseconds < StartMs)
            {
                return 0;
            }
            if (EveryMs <= 0)
            {
                return Readings.Count;
            }
            var due = (int)Math.Min(int.MaxValue, (sinceConnect.TotalMilliseconds - StartMs) / EveryMs + 1);
            return Repeat ? due : Math.Min(due, Readings.Count);
        }

        public ReadingConfig this[int number] => Readings[number % Readings.Count];
    }

    /// <summary>
    /// A stored batch: its name, its type (kind-specific, e.g. "cleanliness" or "velocity"), whether it is a fixed
    /// batch of FixedSize readings, its times, limits and readings. A batch with Parts is an auto-split batch: each
    /// part is a batch of its own on the gauge, chained to the one before.
    /// </summary>
    public sealed class BatchConfig
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public int FixedSize { get; set; }

        public DateTime? Created { get; set; }

        public DateTime? Updated { get; set; }

        public LimitsConfig Limits { get; set; }

        public List<ReadingConfig> Readings { get; set; } = new List<ReadingConfig>();

        public List<BatchConfig> Parts { get; set; }

        [JsonExtensionData]
        public Dictionary<string, JsonElement> Extra { get; set; } = new Dictionary<string, JsonElement>();
    }

    public sealed class LimitsConfig
    {
        public double? Low { get; set; }

        public double? High { get; set; }

        public double? Nominal { get; set; }
    }

    /// <summary>
    /// One reading: a number, a list of numbers, or an object with "values" (a list, or named values), "time" and
    /// "deleted" (taken out of the statistics on the gauge) and kind-specific members (Extra).
    /// </summary>
    [JsonConverter(typeof(ReadingConfigConverter))]
    public sealed class ReadingConfig
    {
        public double[] Values { get; set; } = new double[0];

        public Dictionary<string, double> Named { get; set; } = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);

        public DateTime? Time { get; set; }

        public bool Deleted { get; set; }

        public Dictionary<string, JsonElement> Extra { get; set; } = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);

        public double Value(int index, double missing = double.NaN)
        {
            return index < Values.Length ? Values[index] : missing;
        }

        public string Text(string name)
        {
            return Extra.TryGetValue(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }

        public double? Number(string name)
        {
            if (Extra.TryGetValue(name, out var value))
            {
                return ConfigReader.ToDouble(value);
            }
            return null;
        }

        public double[] Numbers(string name)
        {
            return Extra.TryGetValue(name, out var value) && value.ValueKind == JsonValueKind.Array
                ? value.EnumerateArray().Select(ConfigReader.ToDouble).ToArray()
                : null;
        }
    }

    internal sealed class ReadingConfigConverter : JsonConverter<ReadingConfig>
    {
        public override ReadingConfig Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using var document = JsonDocument.ParseValue(ref reader);
            var element = document.RootElement;
            var reading = new ReadingConfig();
            switch (element.ValueKind)
            {
                case JsonValueKind.Number:
                case JsonValueKind.String:
                    reading.Values = new[] { ConfigReader.ToDouble(element) };
                    break;
                case JsonValueKind.Array:
                    reading.Values = element.EnumerateArray().Select(ConfigReader.ToDouble).ToArray();
                    break;
                case JsonValueKind.Object:
                    foreach (var property in element.EnumerateObject())
                    {
                        switch (property.Name.ToLowerInvariant())
                        {
                            case "value":
                                reading.Values = new[] { ConfigReader.ToDouble(property.Value) };
                                break;
                            case "values":
                                if (property.Value.ValueKind == JsonValueKind.Object)
                                {
                                    foreach (var named in property.Value.EnumerateObject())
                                    {
                                        reading.Named[named.Name] = ConfigReader.ToDouble(named.Value);
                                    }
                                }
                                else if (property.Value.ValueKind == JsonValueKind.Array)
                                {
                                    reading.Values = property.Value.EnumerateArray().Select(ConfigReader.ToDouble).ToArray();
                                }
                                else
                                {
                                    reading.Values = new[] { ConfigReader.ToDouble(property.Value) };
                                }
                                break;
                            case "time":
                                reading.Time = ConfigReader.ToTime(property.Value);
                                break;
                            case "deleted":
                                reading.Deleted = property.Value.ValueKind == JsonValueKind.True;
                                break;
                            default:
                                reading.Extra[property.Name] = property.Value.Clone();
                                break;
                        }
                    }
                    break;
                default:
                    throw new JsonException("A reading is a number, a list of numbers or an object");
            }
            return reading;
        }

        public override void Write(Utf8JsonWriter writer, ReadingConfig value, JsonSerializerOptions options)
        {
            writer.WriteStartArray();
            foreach (var number in value.Values)
            {
                writer.WriteNumberValue(number);
            }
            writer.WriteEndArray();
        }
    }

    /// <summary>
    /// Reads the loosely typed members of the file.
    /// </summary>
    public static class ConfigReader
    {
        public static double ToDouble(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Number:
                    return element.GetDouble();
                case JsonValueKind.String:
                    var text = element.GetString();
                    if (string.Equals(text, "NaN", StringComparison.OrdinalIgnoreCase) || text.Length == 0)
                    {
                        return double.NaN;
                    }
                    return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                case JsonValueKind.Null:
                    return double.NaN;
                default:
                    throw new JsonException("Not a number: " + element);
            }
        }

        public static DateTime? ToTime(JsonElement element)
        {
            if (element.ValueKind != JsonValueKind.String)
            {
                return null;
            }
            return DateTime.Parse(element.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
        }

        public static string Text(Dictionary<string, JsonElement> extra, string name, string missing = null)
        {
            return Find(extra, name) is JsonElement value && value.ValueKind == JsonValueKind.String ? value.GetString() : missing;
        }

        public static double Number(Dictionary<string, JsonElement> extra, string name, double missing)
        {
            return Find(extra, name) is JsonElement value && value.ValueKind != JsonValueKind.Null ? ToDouble(value) : missing;
        }

        public static bool Flag(Dictionary<string, JsonElement> extra, string name, bool missing)
        {
            if (Find(extra, name) is JsonElement value)
            {
                return value.ValueKind == JsonValueKind.True || (value.ValueKind != JsonValueKind.False && missing);
            }
            return missing;
        }

        public static JsonElement? Find(Dictionary<string, JsonElement> extra, string name)
        {
            if (extra == null)
            {
                return null;
            }
            foreach (var pair in extra)
            {
                if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Value;
                }
            }
            return null;
        }
    }
}
