/*
 * Stores text by file name: save or load whole text, append a line, load or clear lines, and load
 * an asset. The write operations return a success flag.
 */
using System;

namespace Zalrivik
{
    public interface ISaveAndLoad
    {
        bool SaveText(String filename, String text);

        bool AppendLine(String filename, String text);

        string[] LoadLines(String filename);

        bool ClearLines(String filename);

        string LoadText(string filename);

        string LoadAsset(string filename);
    }
}
