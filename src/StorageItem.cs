/*
 * Describes one item by number, names, version, size in bytes and comment, and builds a one-line
 * label from them. Describe picks a display name, asks FormatSize for a gigabyte string, and then
 * chooses a format with or without the size. ToString returns the same label.
 */
using System;
using Resources;

namespace App
{
    public class StorageItem
    {

        private int number;
        public int Number { get => number; set => number = value; }

        private string name;
        public string Name { get => name; set => name = value; }

        private string alias;
        public string Alias { get => alias; set => alias = value; }

        private string caption;
        public string Caption { get => caption; set => caption = value; }

        private string version;
        public string Version { get => version; set => version = value; }

        private UInt64 bytes;
        public UInt64 Bytes { get => bytes; set => bytes = value; }

        private string comment;
        public string Comment { get => comment; set => comment = value; }


        public string Describe()
        {

            // Alias wins whenever it is non-empty. If Alias and Name are both null or empty, for
            // Number 3 the name becomes Strings.NV() followed by 3.
            var v = !string.IsNullOrEmpty(Alias) ? Alias : Name;
            if (string.IsNullOrEmpty(v))
                v = Strings.NV() + this.Number;
            var w = FormatSize(Bytes);
            // A null or empty size string selects the two-argument format, which leaves the size
            // out.
            return !string.IsNullOrEmpty(w)
                ? string.Format(Strings.Nv(), Number, v, w)
                : string.Format(Strings.NW(), Number, v);
        }


        public override string ToString() => Describe();


        static string FormatSize(UInt64 v)
        {
            // Zero bytes gives Strings.E() rather than a formatted zero.
            if (v == 0)
                return Strings.E();
              
            // Dividing by 2^30 as a double keeps the fraction, so 1,610,612,736 bytes gives 1.5.
            var w = v / 1_073_741_824.0;
            return string.Format(Strings.Nw(), w);
        }

    }
}
