/*
 * Serializes a Dictionary as item elements, each wrapping key and value elements written by an
 * XmlSerializer for its type, and reads that layout back. Strecken uses it to store route
 * start/stop pairs under integer IDs.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ZUSIBU.Classes;

[XmlRoot("dictionary")]
public class SerializableDictionary<TKey, TValue>
    : Dictionary<TKey, TValue>, IXmlSerializable
{
    public SerializableDictionary() { }

    public XmlSchema? GetSchema()
    {
        return null;
    }

    public void ReadXml(XmlReader reader)
    {
        XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
        XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

        // The empty-element check must come before Read, because Read moves past the start tag; an
        // empty dictionary element then leaves nothing to consume.
        bool wasEmpty = reader.IsEmptyElement;
        reader.Read();

        if (wasEmpty)
            return;

        // The loop ends at the wrapper's end tag; MoveToContent skips whitespace between items, so
        // NodeType reflects the next item or the end tag.
        while (reader.NodeType != XmlNodeType.EndElement)
        {
            reader.ReadStartElement("item");

            reader.ReadStartElement("key");
            TKey key = (TKey)keySerializer.Deserialize(reader)!;
            reader.ReadEndElement();

            reader.ReadStartElement("value");
            TValue value = (TValue)valueSerializer.Deserialize(reader)!;
            reader.ReadEndElement();

            this.Add(key, value);

            reader.ReadEndElement();
            reader.MoveToContent();
        }
        reader.ReadEndElement();
    }

    public void WriteXml(XmlWriter writer)
    {
        XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
        XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

        foreach (TKey key in Keys)
        {
            writer.WriteStartElement("item");

            writer.WriteStartElement("key");
            keySerializer.Serialize(writer, key);
            writer.WriteEndElement();

            writer.WriteStartElement("value");
            valueSerializer.Serialize(writer, this[key]);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
    }
}

public class Strecke
{
    public string? Start;
    public string? Stop;
}

public class Strecken : SerializableDictionary<int, Strecke>
{
    public int StreckeID((string? Start, string? Stop) point)
    {
        if (point.Start is not null && point.Stop is not null)
        {
            // Matching ignores case on both ends. When nothing matches, FirstOrDefault yields a
            // default pair whose Key 0 means not found, so IDs must start at 1.
            var theID = this.FirstOrDefault(s => s.Value.Start!.Equals(point.Start, StringComparison.OrdinalIgnoreCase) &&
                                                 s.Value.Stop!.Equals(point.Stop, StringComparison.OrdinalIgnoreCase)).Key;
            if (theID == 0) // Not found - new Strecke required
            {
                // The new ID is Count + 1, e.g. 4 when three routes are stored.
                Add(Count + 1, new Strecke { Start = point.Start, Stop = point.Stop });
                return Keys.Last();
            }
            else
            {
                return theID;
            }
        }
        // If either end is missing, the result is -1 and nothing is stored.
        return -1;
    }
}
