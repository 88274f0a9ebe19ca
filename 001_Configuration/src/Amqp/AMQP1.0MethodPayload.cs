/*
 * Class id and method id of a method frame, written and read class id first; FrameReader uses both
 * values to choose which method type to build.
 */
using System.IO;

namespace Configuration.Amqp
{
    public class MethodPayload
    {

        public UShortField ClassId { get; private set; } = new UShortField();

        public UShortField MethodId { get; private set; } = new UShortField();

        public void Serialize(Stream stream)
        {
            ClassId.Serialize(stream);
            MethodId.Serialize(stream);
        }

        public void Parse(System.IO.Stream stream)
        {
            ClassId.Parse(stream);
            MethodId.Parse(stream);
        }

        public override string ToString()
        {
            return "Class: " + ClassId + "; Method: " + MethodId;
        }

    }
}
