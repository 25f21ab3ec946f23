/*
 * Returns this assembly's version as dot-joined numbers, e.g. 1.0.0.0.
 */
using System.Reflection;

namespace BELNOZALoader {
    static class Info {
        public static string GetAssemblyVersion() {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
