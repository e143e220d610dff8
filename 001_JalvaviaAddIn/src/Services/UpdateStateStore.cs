/*
 * Loads and saves the small JSON file that records which update version was last offered. Load
 * returns an empty state for a blank path or a missing file. Save creates the parent directory
 * when needed and overwrites the file.
 */
using Jalvavia.AddIn.Models;
using System.IO;
using System.Runtime.Serialization.Json;

namespace Jalvavia.AddIn.Services
{
    public sealed class UpdateStateStore
    {
        private static readonly DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(UpdatePromptState));

        public UpdatePromptState Load(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                return new UpdatePromptState();
            }

            using (var stream = File.OpenRead(path))
            {
                // A null parse result becomes a fresh state, and content that is not valid JSON
                // makes ReadObject throw to the caller.
                return Serializer.ReadObject(stream) as UpdatePromptState ?? new UpdatePromptState();
            }
        }

        public void Save(string path, UpdatePromptState state)
        {
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // File.Create truncates any existing file, so each save replaces the whole state; a
            // null state is written as an empty one.
            using (var stream = File.Create(path))
            {
                Serializer.WriteObject(stream, state ?? new UpdatePromptState());
            }
        }
    }
}
