/*
 * Base type for wire fields that write and read their own value on a stream.
 */
using System.IO;

namespace Configuration.Amqp
{
	public abstract class AmqpField
	{
        public abstract void  Serialize(Stream stream);
        public abstract void  Parse(Stream stream);

    }
}
