/*
 * Holds the shared data folder path under the user's application-data folder and a debugging flag,
 * both as mutable statics.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace internetBlocker
{
    public class Form1 : Form
    {
        public static string myFirstWebBrowserFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "internetBlocker") + Path.DirectorySeparatorChar;
        public static bool debugging = false;
    }
}
