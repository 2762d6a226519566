// Part of the stand-ins, not the vendor's code: the stand-ins' own ECR line protocol
// (README.md, "The stand-ins' ECR link"), shared by the ECRCommXLib replacement and the terminal stand-in
// (stubs/Terminal compiles this file too).
using System;
using System.Collections.Generic;
using System.Text;

namespace ECRCommXLib
{
    internal static class EcrLine
    {
        private const string Plain = "\\\t\n\r";
        private const string Escaped = "\\tnr";

        public static readonly Encoding Cp1251 = CodePagesEncodingProvider.Instance.GetEncoding(1251);

        public static byte[] Escape(byte[] raw)
        {
            var escaped = new List<byte>();
            foreach (byte b in raw)
            {
                int i = Plain.IndexOf((char)b);
                if (i >= 0)
                {
                    escaped.Add((byte)'\\');
                    escaped.Add((byte)Escaped[i]);
                }
                else
                {
                    escaped.Add(b);
                }
            }
            return escaped.ToArray();
        }

        public static byte[] Unescape(ReadOnlySpan<byte> escaped)
        {
            var raw = new List<byte>();
            for (int i = 0; i < escaped.Length; i++)
            {
                raw.Add(escaped[i] == '\\' && i + 1 < escaped.Length ? (byte)Plain[Escaped.IndexOf((char)escaped[++i])] : escaped[i]);
            }
            return raw.ToArray();
        }

        /// <summary>A line without its LF; null at the end of the stream</summary>
        public static byte[] ReadLine(Func<int> readByte)
        {
            var line = new List<byte>();
            int b;
            while ((b = readByte()) != '\n')
            {
                if (b < 0)
                    return null;
                line.Add((byte)b);
            }
            return line.ToArray();
        }

        /// <summary>A request: its fields escaped, each after a TAB but the first, then LF</summary>
        public static byte[] Request(IEnumerable<byte[]> fields)
        {
            var line = new List<byte>();
            foreach (byte[] field in fields)
            {
                if (line.Count > 0)
                    line.Add((byte)'\t');
                line.AddRange(Escape(field));
            }
            line.Add((byte)'\n');
            return line.ToArray();
        }

        public static byte[][] SplitRequest(byte[] line)
        {
            var fields = new List<byte[]>();
            int start = 0;
            for (int i = 0; i <= line.Length; i++)
            {
                if (i == line.Length || line[i] == '\t')
                {
                    fields.Add(Unescape(line.AsSpan(start, i - start)));
                    start = i + 1;
                }
            }
            return fields.ToArray();
        }

        /// <summary>A response: a line Name=value for each field, then an empty line</summary>
        public static byte[] Response(IEnumerable<KeyValuePair<string, string>> fields)
        {
            var lines = new List<byte>();
            foreach (var field in fields)
            {
                lines.AddRange(Encoding.ASCII.GetBytes(field.Key + "="));
                lines.AddRange(Escape(Cp1251.GetBytes(field.Value)));
                lines.Add((byte)'\n');
            }
            lines.Add((byte)'\n');
            return lines.ToArray();
        }

        /// <summary>Reads a response into the fields; false when the stream ends first</summary>
        public static bool ReadResponse(Func<int> readByte, IDictionary<string, byte[]> fields)
        {
            byte[] line;
            while ((line = ReadLine(readByte)) != null && line.Length > 0)
            {
                int eq = Array.IndexOf(line, (byte)'=');
                fields[Encoding.ASCII.GetString(line, 0, eq)] = Unescape(line.AsSpan(eq + 1));
            }
            return line != null;
        }
    }
}
