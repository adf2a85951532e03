/*
 * Parses command-line arguments into one process-wide dictionary of lowercased keys and unchanged
 * values, which is read through ValueOfArg or ArgumentPairs. ProcessComandLineArgs must run before
 * any lookup, because until then the dictionary is empty.
 */
using System;
using System.Collections.Generic;

namespace ClientLib
{
    public sealed class ComandLineArgs
    {
        // Private constructor disables instantiation
        private ComandLineArgs()
        {}
        static readonly ComandLineArgs instance = new ComandLineArgs();
        public static ComandLineArgs Instance { get { return instance; } }
        private static Dictionary<string, string> _argumentPairs = new Dictionary<string, string>();
        public static Dictionary<string, string> ArgumentPairs
        {
            get { return _argumentPairs; }
            set { _argumentPairs = value; }
        }

        public static string ValueOfArg(string arg)
        {
            // Keys are stored lowercased, so lowering the query makes lookups case-insensitive; a
            // null query throws here.
            arg = arg.ToLowerInvariant();
            if (ArgumentPairs.ContainsKey(arg))
            {
                return ArgumentPairs[arg];
            }
            else
            {
                return null;
            }

        }

        public static void ProcessComandLineArgs(string[] args)
        {
            if (args.Length > 0)
            {

                foreach (string arg in args)
                {
                    string trimmedArg = arg;
                    while (trimmedArg.StartsWith("\""))
                    {
                        trimmedArg = trimmedArg.Remove(0, 1);
                    }
                    while (trimmedArg.EndsWith("\""))
                    {
                        trimmedArg = trimmedArg.Remove(trimmedArg.Length - 1 , 1);
                    }
                    // The two-part limit keeps any later '=' in the value: "User=a=b" with its
                    // quotes stripped gives key user and value a=b.
                    string[] argPair = trimmedArg.Split(new char[] { '=' }, 2);
                    if (argPair.Length >= 2)
                    {
                        // Add throws ArgumentException when a key, after lowercasing, occurs
                        // twice.
                        ArgumentPairs.Add(argPair[0].ToLowerInvariant(), argPair[1]);
                    }
                    else
                    {
                        ArgumentPairs.Add(argPair[0].ToLowerInvariant(), string.Empty);
                    }
                }
            }
        }
    }
}
