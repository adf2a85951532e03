/*
 * Reads a six-line world file into memory once, at construction, and exposes each line as a double
 * through six properties chosen by line position. A read failure is written to the console instead
 * of being thrown, which leaves the list short or empty. A later property read on a missing line
 * then throws from the ArrayList index.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections;

namespace Mapper.HelperCode
{
    public class WorldFile
    {
        private string msFileName;
        private ArrayList alWorldFile = new ArrayList();

        public WorldFile(string sFileName)
        {
            msFileName = sFileName;
            ParseWorldFile();
        }

        private void ParseWorldFile()
        {
            try
            {
                // Create an instance of StreamReader to read from a file.
                using (StreamReader sr = new StreamReader(msFileName))
                {
                    string sLine;

                    // Read lines from the file until the end of 
                    // the file is reached.
                    while ((sLine = sr.ReadLine()) != null)
                    {
                        alWorldFile.Add(sLine.Trim());
                    }
                }
            }
            catch (Exception e)
            {
                // Let the user know what went wrong.
                Console.WriteLine("The file could not be read:");
                Console.WriteLine(e.Message);
            }
        }

        public double XScale
        {
            // The mapping is purely positional: indexes 0 through 5 feed these six properties in
            // order, so lines in another order give wrong values without any error.
            get { return Convert.ToDouble(alWorldFile[0]); }
        }
        public double YRotation
        {
            get { return Convert.ToDouble(alWorldFile[1]); }
        }
        public double XRotation
        {
            get { return Convert.ToDouble(alWorldFile[2]); }
        }
        public double YScale
        {
            get { return Convert.ToDouble(alWorldFile[3]); }
        }
        public double XOrigin
        {
            get { return Convert.ToDouble(alWorldFile[4]); }
        }
        public double YOrigin
        {
            get { return Convert.ToDouble(alWorldFile[5]); }
        }
    }
}
