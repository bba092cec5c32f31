// Stand-in for hex55.exe, the chip maker's converter from a .out file to a flash .hex file, which
// can't be had here. It takes the same arguments (the input path first, the output path after -o,
// the other options ignored) and writes the input's bytes as uppercase hex text, 16 bytes a line.
using System;
using System.IO;
using System.Text;

namespace Hex55
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int output = Array.IndexOf(args, "-o");
            if (args.Length == 0 || output < 1 || output + 1 >= args.Length)
            {
                Console.Error.WriteLine("usage: hex55 input.out [options] -o output.hex");
                return 1;
            }

            byte[] input = File.ReadAllBytes(args[0]);
            StringBuilder hex = new StringBuilder();
            for (int i = 0; i < input.Length; i++)
            {
                hex.Append(input[i].ToString("X2"));
                if (i % 16 == 15 || i == input.Length - 1)
                    hex.AppendLine();
            }
            File.WriteAllText(args[output + 1], hex.ToString());
            return 0;
        }
    }
}
