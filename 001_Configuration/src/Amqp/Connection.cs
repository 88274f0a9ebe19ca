/*
 * Holds the constant 10, which matches the connection methods' class id. It also has a private
 * Start that returns the buffer of a new MemoryStream without writing anything to it.
 */
using System.Collections.Generic;
using System.IO;

namespace Configuration.Amqp
{
    internal class Connection
    {
        private const int Id = 10;

        public Connection()
        {

        }

        private byte[] Start(byte major_version, byte minor_version, Dictionary<string, byte[]> properties)
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                return memStream.GetBuffer();
            }
        }
    }
}
