/*
 * Keeps the stored records, one XML file a record type in the Texsender folder under the user's
 * application data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Db
{
    public class Entity
    {
        public int Id { get; set; }
    }

    public class Messages : Entity
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string Format { get; set; }
        /// <summary>
        /// Path of a file sent with the message, or empty.
        /// </summary>
        public string File { get; set; }
    }

    public class Emojis : Entity
    {
        public string Name { get; set; }
        /// <summary>
        /// The picture as Base64 PNG text.
        /// </summary>
        public string Image { get; set; }
    }

    public class DbService
    {
        private static readonly object _lock = new object();
        private readonly string _folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Texsender");

        private string FileOf<T>() => Path.Combine(_folder, typeof(T).Name + ".xml");

        /// <summary>
        /// Every stored record of T; none when nothing is stored yet.
        /// </summary>
        public List<T> GetList<T>() where T : Entity
        {
            lock (_lock)
            {
                if (!File.Exists(FileOf<T>()))
                    return new List<T>();
                using (var reader = new StreamReader(FileOf<T>()))
                {
                    return (List<T>)new XmlSerializer(typeof(List<T>)).Deserialize(reader);
                }
            }
        }

        /// <summary>
        /// Stores model; with isIdentity it first gets the next free Id. Returns the Id.
        /// </summary>
        public int AddModel<T>(T model, bool isIdentity) where T : Entity
        {
            lock (_lock)
            {
                var list = GetList<T>();
                if (isIdentity)
                    model.Id = list.Count == 0 ? 1 : list.Max(item => item.Id) + 1;
                list.Add(model);
                Save(list);
                return model.Id;
            }
        }

        public void DelById<T>(int id) where T : Entity
        {
            lock (_lock)
            {
                var list = GetList<T>();
                list.RemoveAll(item => item.Id == id);
                Save(list);
            }
        }

        private void Save<T>(List<T> list)
        {
            Directory.CreateDirectory(_folder);
            using (var writer = new StreamWriter(FileOf<T>()))
            {
                new XmlSerializer(typeof(List<T>)).Serialize(writer, list);
            }
        }
    }
}
