// Stand-in for the message encoding of WCF's named-pipe transport (not served for .NET 10):
// names the pipe of an address and writes/reads the values a call carries (null, strings, numbers, booleans, enum values).
using System;
using System.IO;

namespace System.ServiceModel
{
    internal static class PipeMessage
    {
        private const byte NullValue = 0;
        private const byte StringValue = 1;
        private const byte BooleanValue = 2;
        private const byte Int32Value = 3;
        private const byte DoubleValue = 4;
        private const byte EnumValue = 5;
        private const byte FaultValue = 6;

        public static string PipeName(Uri address)
        {
            return "netpipe_" + Uri.UnescapeDataString(address.AbsolutePath.Trim('/')).Replace('/', '_');
        }

        /// <summary>
        /// Unlike WCF's serializers, which take any data contract, only the types below can be
        /// sent; a long, a float or any other type throws NotSupportedException.
        /// </summary>
        public static void WriteValue(BinaryWriter writer, object value)
        {
            if (value == null)
            {
                writer.Write(NullValue);
            }
            else if (value is string)
            {
                writer.Write(StringValue);
                writer.Write((string)value);
            }
            else if (value is bool)
            {
                writer.Write(BooleanValue);
                writer.Write((bool)value);
            }
            else if (value is Enum)
            {
                writer.Write(EnumValue);
                writer.Write(value.GetType().AssemblyQualifiedName);
                writer.Write(Convert.ToInt64(value));
            }
            else if (value is int)
            {
                writer.Write(Int32Value);
                writer.Write((int)value);
            }
            else if (value is double)
            {
                writer.Write(DoubleValue);
                writer.Write((double)value);
            }
            else
            {
                throw new NotSupportedException("A value of type " + value.GetType().FullName + " cannot be sent over the pipe.");
            }
        }

        public static void WriteFault(BinaryWriter writer, string message)
        {
            writer.Write(FaultValue);
            writer.Write(message);
        }

        public static object ReadValue(BinaryReader reader)
        {
            byte tag = reader.ReadByte();
            switch (tag)
            {
                case NullValue:
                    return null;
                case StringValue:
                    return reader.ReadString();
                case BooleanValue:
                    return reader.ReadBoolean();
                case Int32Value:
                    return reader.ReadInt32();
                case DoubleValue:
                    return reader.ReadDouble();
                case EnumValue:
                    Type enumType = Type.GetType(reader.ReadString(), true);
                    return Enum.ToObject(enumType, reader.ReadInt64());
                case FaultValue:
                    // A fault becomes an InvalidOperationException with the service's message,
                    // where a WCF client throws a FaultException.
                    throw new InvalidOperationException(reader.ReadString());
                default:
                    throw new InvalidDataException("Unknown value tag " + tag + " on the pipe.");
            }
        }
    }
}
