/*
 * Stores and reloads unsaved entity field values as a JSON list of name and value pairs. The file
 * is save.temp.json, in a folder named by courseType under application data. Save writes the list,
 * and Read returns the pairs, or null when no file exists.
 */
namespace CatcherEntity.common
{
    using CatcherEntity.model;
    using Guodao;
    using Guodao.IO;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    
    public class TempSave
    {
        public static void Save(IEntity entity, string courseType)
        {
            try
            {
                var file = getFile(courseType);
                // Null values are stored as empty strings, so a restore cannot tell a null value
                // from an empty one.
                var kvs = entity.GetAllFields().Map(f => new KeyValuePair<string, string>(f.name, (f.value == null) ? "" : f.value.ToString()));
                var json = JsonConvert.SerializeObject(kvs);

                System.IO.File.WriteAllText(file, json);
            }
            catch
            {
            }

        }

        public static List<KeyValuePair<string, string>> Read(string courseType)
        {
            string file = getFile(courseType);
            if (System.IO.File.Exists(file))
            {
                var json = System.IO.File.ReadAllText(file);
                // Unlike Save, reading has no catch, so an unreadable or malformed file throws to
                // the caller.
                return JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(json);
            }
            return null;
        }

        private static string getFile(string courseType)
        {
            string path = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string file = Path.Combine(path, courseType, "save.temp.json");
            Guodao.IO.File.CreateFileDirectory(file);
            return file;
        }
    }
}
