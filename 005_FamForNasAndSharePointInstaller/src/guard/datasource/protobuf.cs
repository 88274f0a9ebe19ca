/*
 * Defines protobuf-net message contracts for a client request, a server reply and policy rule
 * data, mapping each property to a numbered wire field. Client_request and Server_reply each carry
 * a session id and a nested Application_data body. Client_request can also carry a Bind_info list,
 * and Policy_rule_item can nest a Value_group. Each class keeps an extension object so that fields
 * it does not declare survive a read and a re-write. The classes have no logic beyond property
 * storage; the protobuf-net serializer does all encoding and decoding from these attributes.
 */
namespace guard.datasource {

    /// <summary>
    /// The contract name matters only for schemas; the wire carries field numbers, not names, so
    /// renaming the class does not change the encoded bytes.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Bind_info")]
    public class Bind_info : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// Holds fields read from the wire that match no ProtoMember here. protobuf-net fills it on
        /// deserialize and writes it back on serialize, so unknown fields are not lost when a
        /// message is re-encoded. It stays null until an extension is first needed.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;

        /// <summary>
        /// Created at construction and never reassigned, so vars is never null, and an empty list
        /// writes no field 1. With no setter, protobuf-net adds decoded items to this existing
        /// list, so deserializing into an object that already has items appends to them rather than
        /// replacing them.
        /// </summary>
        private readonly global::System.Collections.Generic.List<Bind_variable> _vars = new global::System.Collections.Generic.List<Bind_variable>();
        /// <summary>
        /// A repeated field: each Bind_variable is written as its own length-delimited field 1, in
        /// list order, with duplicates kept. The key byte per element is (1 &lt;&lt; 3) | 2 = 10.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, Name=@"vars", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public global::System.Collections.Generic.List<Bind_variable> vars
        {
            get { return _vars; }
        }

        #region IExtensible
        /// <summary>
        /// Used only by protobuf-net. With createIfMissing false it returns the stored object, or
        /// null if there is none. With true it first creates an object and stores it in
        /// extensionObject, so later calls see the same instance.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
              { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
        #endregion
    }

    /// <summary>
    /// Request message: session_id and data are marked required, and the other members fall back to
    /// their declared defaults when absent.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Client_request")]
    public class Client_request : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// Wire values come from the ProtoEnum Value settings, not from member order. Changing a
        /// number breaks agreement with any peer using the old mapping, while adding a member with
        /// a new number does not.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name=@"FAM_Action_op")]
        public enum FAM_Action_op
        {
            /// <summary>
            /// ACTION_OP_NONE is also the property default below, so a request with this op writes
            /// no field 7 at all.
            /// </summary>
            [global::ProtoBuf.ProtoEnum(Name=@"ACTION_OP_NONE", Value=0)]
            ACTION_OP_NONE = 0,

            [global::ProtoBuf.ProtoEnum(Name=@"ACTION_OP_OPEN", Value=1)]
            ACTION_OP_OPEN = 1,

            [global::ProtoBuf.ProtoEnum(Name=@"ACTION_OP_READ", Value=2)]
            ACTION_OP_READ = 2,

            [global::ProtoBuf.ProtoEnum(Name=@"ACTION_OP_WRITE", Value=3)]
            ACTION_OP_WRITE = 3,

            [global::ProtoBuf.ProtoEnum(Name=@"ACTION_OP_EXECUTE", Value=4)]
            ACTION_OP_EXECUTE = 4,

            [global::ProtoBuf.ProtoEnum(Name=@"ACTION_OP_DELETE", Value=5)]
            ACTION_OP_DELETE = 5,

            [global::ProtoBuf.ProtoEnum(Name=@"ACTION_OP_FILEOP", Value=6)]
            ACTION_OP_FILEOP = 6,

            [global::ProtoBuf.ProtoEnum(Name=@"ACTION_OP_CREATE_WEBSITE", Value=7)]
            ACTION_OP_CREATE_WEBSITE = 7,

            [global::ProtoBuf.ProtoEnum(Name=@"ACTION_OP_DELETE_WEBSITE", Value=8)]
            ACTION_OP_DELETE_WEBSITE = 8,

            [global::ProtoBuf.ProtoEnum(Name=@"ACTION_OP_CREATE_DOC_LIB", Value=9)]
            ACTION_OP_CREATE_DOC_LIB = 9,

            [global::ProtoBuf.ProtoEnum(Name=@"ACTION_OP_DELETE_DOC_LIB", Value=10)]
            ACTION_OP_DELETE_DOC_LIB = 10,

            [global::ProtoBuf.ProtoEnum(Name=@"ACTION_OP_CREATE_DOC", Value=11)]
            ACTION_OP_CREATE_DOC = 11,

            [global::ProtoBuf.ProtoEnum(Name=@"ACTION_OP_DELETE_DOC", Value=12)]
            ACTION_OP_DELETE_DOC = 12,

            [global::ProtoBuf.ProtoEnum(Name=@"ACTION_OP_DELETE_DOC_VER", Value=13)]
            ACTION_OP_DELETE_DOC_VER = 13,

            [global::ProtoBuf.ProtoEnum(Name=@"ACTION_OP_CREATE_ATTACHMENT", Value=14)]
            ACTION_OP_CREATE_ATTACHMENT = 14,

            [global::ProtoBuf.ProtoEnum(Name=@"ACTION_OP_DELETE_ATTACHMENT", Value=15)]
            ACTION_OP_DELETE_ATTACHMENT = 15,

            [global::ProtoBuf.ProtoEnum(Name=@"ACTION_OP_CHECK_IN_DOC", Value=16)]
            ACTION_OP_CHECK_IN_DOC = 16,

            [global::ProtoBuf.ProtoEnum(Name=@"ACTION_OP_CHECK_OUT_DOC", Value=17)]
            ACTION_OP_CHECK_OUT_DOC = 17,

            [global::ProtoBuf.ProtoEnum(Name=@"ACTION_OP_UNCHECK_OUT_DOC", Value=18)]
            ACTION_OP_UNCHECK_OUT_DOC = 18,

            [global::ProtoBuf.ProtoEnum(Name=@"ACTION_OP_UPDATE_DOC", Value=19)]
            ACTION_OP_UPDATE_DOC = 19
        }
  
        /// <summary>
        /// Same round-trip store for undeclared fields as in Bind_info.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        /// <summary>
        /// Has no initializer, so a new request has session_id 0. Because the field is required, it
        /// is written even at 0.
        /// </summary>
        private long _session_id;
        /// <summary>
        /// These initializers match the DefaultValue attributes on the properties. protobuf-net
        /// skips writing a non-required member whose value equals its DefaultValue, so the two must
        /// stay equal. If this were 5 while DefaultValue stayed 0, a value of 0 would not be
        /// written and the reader would get 5.
        /// </summary>
        private long _request_id = (long)0;
        private Application_data _data;
        private Bind_info _bind_info = null;
        private uint _rule_id = (uint)0;
        private uint _fam_action = (uint)0;
        private Client_request.FAM_Action_op _fam_action_op = Client_request.FAM_Action_op.ACTION_OP_NONE;

        /// <summary>
        /// TwosComplement writes a plain varint with no zigzag step. session_id 1 takes one byte
        /// after key byte (1 &lt;&lt; 3) | 0 = 8, but -1 takes the full ten bytes.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"session_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public long session_id
        {
            get { return _session_id; }
            set { _session_id = value; }
        }
        /// <summary>
        /// Because DefaultValue is 0, a request_id of 0 is omitted, and a reader that finds no
        /// field 2 gets 0. Zero and absent therefore cannot be told apart.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"request_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(long))]
        public long request_id
        {
            get { return _request_id; }
            set { _request_id = value; }
        }
        /// <summary>
        /// Nested message, written length-delimited under key (3 &lt;&lt; 3) | 2 = 26.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"data", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public Application_data data
        {
            get { return _data; }
            set { _data = value; }
        }
        /// <summary>
        /// A null bind_info writes nothing. A decoded request with no field 4 leaves it null, so
        /// check for null before reading vars.
        /// </summary>
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"bind_info", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(Bind_info))]
        public Bind_info bind_info
        {
            get { return _bind_info; }
            set { _bind_info = value; }
        }
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"rule_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(uint))]
        public uint rule_id
        {
            get { return _rule_id; }
            set { _rule_id = value; }
        }
        /// <summary>
        /// A plain unsigned varint: for example, 300 encodes as the two bytes 0xAC 0x02 after key
        /// (6 &lt;&lt; 3) | 0 = 48.
        /// </summary>
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"fam_action", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(uint))]
        public uint fam_action
        {
            get { return _fam_action; }
            set { _fam_action = value; }
        }
        /// <summary>
        /// The enum is written as its numeric value in a varint. For example, ACTION_OP_UPDATE_DOC
        /// goes out as 19 in one byte after key (7 &lt;&lt; 3) | 0 = 56.
        /// </summary>
        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"fam_action_op", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(Client_request.FAM_Action_op.ACTION_OP_NONE)]
        public Client_request.FAM_Action_op fam_action_op
        {
            get { return _fam_action_op; }
            set { _fam_action_op = value; }
        }

        #region IExtensible
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
              { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
        #endregion
    }

    /// <summary>
    /// Reply message: session_id and data are required, but data is field 4 here, not 3. rule_id is
    /// field 9 here rather than 5. A reply's bytes therefore do not line up with a Client_request's
    /// field numbers.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Server_reply")]
    public class Server_reply : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;
        private long _session_id;
        private long _request_id = (long)0;
        /// <summary>
        /// reply_seq is a signed 64-bit varint like request_id, and a sequence of 0 is never
        /// written.
        /// </summary>
        private long _reply_seq = (long)0;
        private Application_data _data;
        /// <summary>
        /// These four counters, like rule_id, default to 0 and are written only when non-zero.
        /// </summary>
        private uint _request_failed = (uint)0;
        private uint _records_affected = (uint)0;
        private uint _execution_time = (uint)0;
        private uint _request_acknowledged_time = (uint)0;
        private uint _rule_id = (uint)0;

        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"session_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public long session_id
        {
            get { return _session_id; }
            set { _session_id = value; }
        }
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"request_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(long))]
        public long request_id
        {
            get { return _request_id; }
            set { _request_id = value; }
        }
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"reply_seq", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(long))]
        public long reply_seq
        {
            get { return _reply_seq; }
            set { _reply_seq = value; }
        }
        /// <summary>
        /// Required nested message, written under key (4 &lt;&lt; 3) | 2 = 34.
        /// </summary>
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"data", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public Application_data data
        {
            get { return _data; }
            set { _data = value; }
        }
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"request_failed", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(uint))]
        public uint request_failed
        {
            get { return _request_failed; }
            set { _request_failed = value; }
        }
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"records_affected", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(uint))]
        public uint records_affected
        {
            get { return _records_affected; }
            set { _records_affected = value; }
        }
        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"execution_time", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(uint))]
        public uint execution_time
        {
            get { return _execution_time; }
            set { _execution_time = value; }
        }
        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"request_acknowledged_time", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(uint))]
        public uint request_acknowledged_time
        {
            get { return _request_acknowledged_time; }
            set { _request_acknowledged_time = value; }
        }
        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"rule_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(uint))]
        public uint rule_id
        {
            get { return _rule_id; }
            set { _rule_id = value; }
        }

        #region IExtensible
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
              { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
        #endregion
    }

    /// <summary>
    /// A required numeric id in field 1 plus a repeated list of strings in field 2.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Value_group")]
    public class Value_group : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        private uint _value_group_id;
        /// <summary>
        /// Read-only and never null. Decoded strings are appended in wire order with duplicates
        /// kept, and an empty list writes no field 2.
        /// </summary>
        private readonly global::System.Collections.Generic.List<string> _member = new global::System.Collections.Generic.List<string>();

        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"value_group_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint value_group_id
        {
            get { return _value_group_id; }
            set { _value_group_id = value; }
        }
        /// <summary>
        /// Each string is its own field-2 entry: key byte (2 &lt;&lt; 3) | 2 = 18, then its UTF-8
        /// byte length, then the bytes. For example, "ab" becomes 18, 2 and its two bytes.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, Name=@"member", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public global::System.Collections.Generic.List<string> member
        {
            get { return _member; }
        }

        #region IExtensible
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
              { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
        #endregion
    }

    /// <summary>
    /// field_name is required. value and value_group are separate optional fields, and nothing here
    /// stops both from being set on one item.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Policy_rule_item")]
    public class Policy_rule_item : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;
        /// <summary>
        /// Has no initializer, so field_name starts null even though field 1 is required.
        /// </summary>
        private string _field_name;
        private string _value = "";
        /// <summary>
        /// A null value_group writes no field 3, and a decoded item without one leaves it null.
        /// </summary>
        private Value_group _value_group = null;
        private bool _inverted = false;

        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"field_name", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string field_name
        {
            get { return _field_name; }
            set { _field_name = value; }
        }
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"value", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string value
        {
            get { return _value; }
            set { _value = value; }
        }
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"value_group", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(Value_group))]
        public Value_group value_group
        {
            get { return _value_group; }
            set { _value_group = value; }
        }
        /// <summary>
        /// Written as a varint 0 or 1. With default false, only true is written, as key (4 &lt;&lt;
        /// 3) | 0 = 32 followed by 1.
        /// </summary>
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"inverted", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(bool))]
        public bool inverted
        {
            get { return _inverted; }
            set { _inverted = value; }
        }

        #region IExtensible
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
              { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
        #endregion
    }

    /// <summary>
    /// Both fields are optional and default to 0, so an action with sequence 0 and type 0 encodes
    /// to no bytes apart from any extension data.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Policy_rule_action")]
    public class Policy_rule_action : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;
        private uint _sequence = (uint)0;
        private uint _type = (uint)0;

        /// <summary>
        /// sequence is field 1 and type is field 2, both unsigned varints. For example, a sequence
        /// of 5 writes key 8 and then 5.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"sequence", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(uint))]
        public uint sequence
        {
            get { return _sequence; }
            set { _sequence = value; }
        }
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(uint))]
        public uint type
        {
            get { return _type; }
            set { _type = value; }
        }

        #region IExtensible
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
              { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
        #endregion
    }

}
