/*
 * Packs byte payloads and their dimension sizes into flat byte messages. A DataElement holds data
 * bytes plus one byte per dimension, and DataPoint joins three elements and appends their byte
 * lengths so a reader can split them again.
 */
using System;
using System.Linq;

namespace Utils.Data
{
    public class DataElement
    {
        public byte[] Data { get; set; }
        public byte[] Dims { get; set; }

        public DataElement(byte[] data, System.Collections.Generic.IEnumerable<int> dims)
        {
            this.Data = data;
            // Each dimension is cast to a byte; in an unchecked context a size above 255 keeps
            // only its low eight bits, so 300 becomes 44.
            this.Dims = dims.Select(d => (byte)d).ToArray();
        }

        public DataElement(byte[] data)
        {
            this.Data = data;
            // The single dimension is the data length itself, subject to the same byte cast.
            this.Dims = new byte[1] { (byte)this.Data.Length };
        }

        public DataElement(byte data)
        {
            this.Data = new byte[1] { data };
            this.Dims = new byte[1] { (byte)this.Data.Length };
        }

        public DataElement(Matrix matrix)
        {
            this.Data = matrix.Values.Select(v => (byte)v).ToArray();
            this.Dims = matrix.Dimensions.Select(v => (byte)v).ToArray();
        }

        public byte[] ToArray()
        {
            // Layout is data, then dims, then one byte giving the dims count; data {5,6,7} with
            // dims {3} gives [5,6,7,3,1].
            byte[] message = new byte[this.Data.Length + this.Dims.Length + 1];
            //Start with the data.
            Array.Copy(this.Data, 0, message, 0, this.Data.Length);
            //Then the dims
            Array.Copy(this.Dims, 0, message, this.Data.Length, this.Dims.Length);
            //Put the number of dims at the end of the message.
            message[message.Length - 1] = (byte)Dims.Length;
            return message;
        }
    }

    public class DataPoint
    {
        public DataElement Core { get; set; }

        public DataElement Meta { get; set; }

        public DataElement Label { get; set; }

        public DataPoint(DataElement core, DataElement meta, DataElement label)
        {
            Core = core;
            Meta = meta;
            Label = label;
        }

        public byte[] ToArray()
        {
            byte[] core = Core.ToArray();
            byte[] meta = Meta.ToArray();
            byte[] label = Label.ToArray();
            // The extra 12 bytes hold three 4-byte int lengths after the payloads, in
            // BitConverter's machine byte order; elements of 5, 5 and 3 bytes give 25 bytes in
            // all.
            byte[] arr = new byte[core.Length + meta.Length + label.Length + 12];
            Array.Copy(core, 0, arr, 0, core.Length);
            Array.Copy(meta, 0, arr, core.Length, meta.Length);
            Array.Copy(label, 0, arr, core.Length + meta.Length, label.Length);

            byte[] coreLength = BitConverter.GetBytes(core.Length);
            byte[] metaLength = BitConverter.GetBytes(meta.Length);
            byte[] labelLength = BitConverter.GetBytes(label.Length);
            Array.Copy(coreLength, 0, arr, arr.Length - 12, 4);
            Array.Copy(metaLength, 0, arr, arr.Length - 8, 4);
            Array.Copy(labelLength, 0, arr, arr.Length - 4, 4);
            return arr;
        }
    }
}
