/*
 * Serializes a network database and writes the text to a file through DatabaseReader.WriteAllText.
 * A null database, or a null, empty or whitespace path, throws before serialization.
 */
using Configuration;
using PrivoTro.Models;

namespace Generation
{
    internal sealed class DatabaseFileWriter : IDatabaseFileWriter
    {
        private readonly DatabaseSerializer serializer;

        public DatabaseFileWriter(DatabaseSerializer serializer)
        {
            this.serializer = serializer;
        }

        public void Write(NetworkDatabase database, string path)
        {
            ArgumentNullException.ThrowIfNull(database);
            ArgumentException.ThrowIfNullOrWhiteSpace(path);

            string json = this.serializer.Serialize(database, true);
            DatabaseReader.WriteAllText(path, json);
        }
    }
}
