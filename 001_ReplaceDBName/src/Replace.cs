/*
 * Replaces every match of a regular expression with a literal string in each file named on the
 * command line. Main builds the regex and the replacement from the first two arguments, FileNames
 * expands the remaining arguments into paths, and Repl rewrites each file in place. A file with no
 * match is not rewritten.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Text;
using System.Collections;

namespace ReplaceDBName

{
    class Replace
    {
        private static ArrayList FileNames(String[] arg)
        {
            char[] WildCardChars = { '*', '?' };
            ArrayList FileList = new ArrayList();
            String directory;

            // Starting at 2 skips the pattern and value arguments; only arguments holding a
            // wildcard are expanded, and the others are added as given.
            for (int i = 2; i < arg.Length; i++)
            {
                if (arg[i].IndexOfAny(WildCardChars) >= 0)
                {
                    String pattern = arg[i];
                    // The directory keeps its trailing backslash, so C:\data\*.sql gives directory
                    // C:\data\ and pattern *.sql.
                    int index = pattern.LastIndexOf('\\');

                    if (index >= 0)
                    {
                        directory = pattern.Substring(0, index + 1);
                        pattern = pattern.Substring(index + 1);
                    }
                    else
                    {
                        directory = Directory.GetCurrentDirectory();
                    }

                    String[] dirFiles = Directory.GetFiles(directory, pattern);

                    foreach (String i2 in dirFiles)
                    {
                        FileList.Add(i2);
                    }
                }
                else
                {
                    FileList.Add(arg[i]);
                }
            }

            return FileList;
        }

        private static void Repl(Regex re, String value, String fn)
        {
            try
            {
                // Setting only Archive clears flags such as ReadOnly, so the later rewrite can
                // open the file.
                File.SetAttributes(fn, FileAttributes.Archive);
                TextReader tr = File.OpenText(fn);
                String s = tr.ReadToEnd();
                Match m = re.Match(s);

                if (m.Success)
                {
                    StringBuilder sb = new StringBuilder(s);
                    // Main's RightToLeft option yields matches from the end of the text backward,
                    // so each edit lies after every remaining match and their indices stay valid.
                    // For aXbX with pattern X and value YY, index 3 gives aXbYY, then index 1
                    // gives aYYbYY.
                    do
                    {
                        sb.Remove(m.Index, m.Length);
                        sb.Insert(m.Index, value);
                        m = m.NextMatch();
                    } while (m.Success);
                    // The reader is closed before CreateText truncates the same file.
                    tr.Close();
                    TextWriter tw = File.CreateText(fn);
                    tw.Write(sb.ToString());
                    tw.Close();
                }
             

            }
            catch (FileNotFoundException)
            {
                Console.WriteLine("-- file " + fn + " not found");
            }
        }

        static void Main(String[] arg)
        {
            if (arg.Length < 3)
            {
                Console.WriteLine("Syntax: Replace pattern value filename {filename}");

            }
            else
            {
                // Repl's in-place editing depends on RightToLeft.
                Regex re = new Regex(arg[0], RegexOptions.RightToLeft);
                String value = arg[1];

                // One pair of surrounding double quotes is stripped; a single quote character is
                // kept as the value.
                if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                {
                    value = value.Substring(1, value.Length - 2);
                }

                ArrayList FileList = FileNames(arg);  

                foreach (String s in FileList)
                {
                    Repl(re, value, s);
                }

            }
        }
    }
}
