/*
 * Saves and restores a PoseSize as JSON in position.txt, inside a folder named by programName
 * under application data. The static constructor sets the path separator that both methods use to
 * build that path.
 */
using System;
using Guodao.IO;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace CatcherEntity.common
{
    public class UI
    {
        private static string sp;

        /// <summary>
        /// 保存UI信息
        /// </summary>
        /// <param name="ps"></param>
        /// <param name="programName"></param>
        public static void SavePosSize(PoseSize ps, string programName)
        {
            try
            {
                string str = JsonConvert.SerializeObject(ps);
                string appData = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // Any failure, including serialization or a bad path, is swallowed, so a save can
                // fail silently.
                string path = appData + sp + programName + sp + "position.txt";
                Guodao.IO.File.CreateFileDirectory(path);

                System.IO.File.WriteAllText(path, str);
            }
            catch
            {

            }

        }

        /// <summary>
        /// 读取UI信息
        /// </summary>
        /// <param name="programName"></param>
        /// <returns></returns>
        public static PoseSize GetPosSize(string programName)
        {
            try
            {
                string appData = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string path = appData + sp + programName + sp + "position.txt";
                var str = System.IO.File.ReadAllText(path);

                return JsonConvert.DeserializeObject<PoseSize>(str);
            }
            catch
            {

            }
            // Null is returned when the file is missing or unreadable, so callers need their own
            // default position and size.
            return null;
        }

        static UI()
        {
            sp = Path.DirectorySeparatorChar.ToString();
        }
    }
}
