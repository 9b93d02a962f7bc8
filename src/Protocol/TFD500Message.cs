/*
 * Holds one protocol message as a byte list whose first byte is the opcode and whose remaining
 * bytes are ASCII parameters. Outgoing messages are built from an opcode and optional characters,
 * and incoming answers are wrapped from raw bytes. Every property reads or rewrites the same list,
 * and the parameter setters keep byte 0 while replacing everything after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace IXSALIA.Journal.TFD500.Communication.Protocol
{
    public class TFD500Message
    {

        /// <summary>
        /// Byte 0 is the opcode and bytes from index 1 on are the parameters; the list stays empty
        /// until an opcode or a raw message is set.
        /// </summary>
        private IList<byte> rawMessage = new List<byte>();


        public TFD500Message(byte[] rawMessage)
        {
            if (rawMessage == null || rawMessage.Length == 0)
            {
                throw new IOException(String.Format("read answer is invalid (answer = {0})", Encoding.ASCII.GetString(rawMessage)));
            }

            this.RawMessage = rawMessage;
        }


        public TFD500Message(TFD500Opcodes opcode)
            : this(opcode, null)
        {
        }


        public TFD500Message(TFD500Opcodes opcode, char[] parameters)
        {
            // The opcode has to be set first: it adds byte 0, which the Parameters setter then
            // keeps in front of the parameter bytes.
            this.Opcode = opcode;

            if (parameters != null)
            {
                // Cloned so that later changes to the caller's array cannot change the message;
                // the setter encodes the characters to bytes at once.
                this.Parameters = (char[])parameters.Clone();
            }
        }


        public TFD500Opcodes Opcode
        {
            get
            {
                if (rawMessage.Count == 0)
                {
                    throw new InvalidOperationException("raw message must be at least 1 byte long for getting opcode");
                }
                return (TFD500Opcodes)rawMessage[0];
            }
            set
            {
                byte byteOpcode = (byte)value;
                if (rawMessage.Count == 0)
                {
                    rawMessage.Add(byteOpcode);
                    return;
                }
                rawMessage[0] = byteOpcode;
            }
        }


        public byte[] RawParameters
        {
            get
            {
                if (rawMessage.Count == 0)
                {
                    throw new InvalidOperationException("raw message must be at least 2 byte long for getting parameters");
                }
                // With only the opcode byte present this gives an empty array.
                int parametersLength = rawMessage.Count - 1;
                var rawParameters = new byte[parametersLength];
                Array.Copy(rawMessage.ToArray(), 1, rawParameters, 0, parametersLength);
                return rawParameters;
            }
            set
            {
                // Keeps the existing opcode byte, or puts 0 in front when the list was empty.
                byte firstByteOfRawMessage = rawMessage.Count > 0 ? rawMessage[0] : (byte)0;
                this.rawMessage.Clear();
                this.rawMessage.Add(firstByteOfRawMessage);
                foreach (var item in value)
                {
                    this.rawMessage.Add(item);
                }
            }
        }


        public char[] Parameters
        {
            get
            {
                // Trim removes leading and trailing whitespace, so offsets used when parsing
                // answers count from the first non-blank character.
                return Encoding.ASCII.GetString(this.RawParameters).Trim().ToCharArray();
            }
            set
            {
                this.RawParameters = Encoding.ASCII.GetBytes(value);
            }
        }


        public byte[] RawMessage
        {
            // Returns a new array, so changing it does not change the message.
            get { return this.rawMessage.ToArray(); }
            set
            {
                this.rawMessage.Clear();
                foreach (var byteOfMessage in value)
                {
                    this.rawMessage.Add(byteOfMessage);
                }
            }
        }


        public override string ToString()
        {
            var messageAsString = new StringBuilder();
            messageAsString.Append((char)this.Opcode);
            messageAsString.Append(new string(this.Parameters));
            return messageAsString.ToString();
        }

    }

}
