/*
 * Defines protobuf-net contracts for the data-source messages: each class maps its properties to
 * fixed field tags, and serializing a Guard_ds_message walks down through whatever nested members
 * are set. Guard_ds_message pairs a required type with one optional member per payload kind, and
 * Event wraps one such message. STAP_Policy_Response can nest a QuarantineList, which holds
 * ConnectionQuarantine entries. Optional members equal to their DefaultValue are left off the wire
 * and read back as the field initializer, so each initializer and its DefaultValue must stay
 * equal. Every class keeps an extension object so fields with unknown tags survive a
 * read-then-write round trip.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace guard.datasource
{
    /// <summary>
    /// A command addressed to one unit. Its type and destination are marked IsRequired, so
    /// protobuf-net writes them on every serialize even when they hold defaults; unit_debug and
    /// data_status are optional payloads.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Console_Command")]
    public class Console_Command : global::ProtoBuf.IExtensible
    {

        /// <summary>
        /// This field has no initializer, so it starts at 0, a number no Type member uses; because
        /// type is required, that 0 is still written unless a caller sets it first.
        /// </summary>
        private Type _type;

        private Unit_Identifier _destination;

        private Unit_Debug _unit_debug = null;

        /// <summary>
        /// Readonly and exposed by a getter only. Deserialization adds decoded items to this same
        /// list, so callers fill it with Add rather than assigning a new list.
        /// </summary>
        private readonly List<Data_Status> _data_status = new List<Data_Status>();

        /// <summary>
        /// Wire values are the explicit numbers 1 to 5, not declaration order; renumbering a member
        /// changes what a peer decodes.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name=@"Type")]
            public enum Type
            {
                    
                [global::ProtoBuf.ProtoEnum(Name=@"UNIT_DEBUG", Value=1)]
                UNIT_DEBUG = 1,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"MUST_GATHER", Value=2)]
                MUST_GATHER = 2,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"DATA_STATUS", Value=3)]
                DATA_STATUS = 3,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"UNREGISTER", Value=4)]
                UNREGISTER = 4,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"GET_STATUS", Value=5)]
                GET_STATUS = 5
            }
    
        /// <summary>
        /// With TwosComplement the enum is written as a plain varint after the key: UNIT_DEBUG
        /// under tag 1 becomes bytes 0x08 0x01.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public Type type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Embedded message, so it is written as a length-prefixed block under tag 2.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"destination", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public Unit_Identifier destination
        {
            get { return _destination; }
            set { _destination = value; }
        }

        /// <summary>
        /// DefaultValue(null) lets protobuf-net skip this member when it is null; a message read
        /// without tag 3 leaves it null.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"unit_debug", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Unit_Debug unit_debug
        {
            get { return _unit_debug; }
            set { _unit_debug = value; }
        }

        /// <summary>
        /// A repeated message field: each Data_Status is written as its own length-prefixed entry
        /// under tag 4, and an empty list writes nothing.
        /// </summary>
        [global::ProtoBuf.ProtoMember(4, Name=@"data_status", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<Data_Status> data_status
        {
            get { return _data_status; }
        }
        /// <summary>
        /// Holds fields whose tags this contract does not declare. protobuf-net creates it on
        /// demand when createIfMissing is true and writes its contents back out on the next
        /// serialize.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }


    /// <summary>
    /// One quarantine entry, in which every member is optional. A freshly constructed entry holds
    /// only defaults and so writes no fields at all.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ConnectionQuarantine")]
    public class ConnectionQuarantine : global::ProtoBuf.IExtensible
    {

        /// <summary>
        /// Strings start empty rather than null, matching DefaultValue(""): an empty value is
        /// omitted on write and an absent field reads back as empty.
        /// </summary>
        private string _server_ip = @"";

        private string _service_name = @"";

        private string _db_user = @"";

        /// <summary>
        /// The three Timestamp members use null to mean unset and are omitted while null. Each is
        /// an embedded message under its own tag: 4, 5 or 6.
        /// </summary>
        private Timestamp _timestamp = null;

        private Timestamp _quarantine_until = null;

        private Timestamp _allow_until = null;

        /// <summary>
        /// false is the default, so tag 7 reaches the wire only when deleted is true.
        /// </summary>
        private bool _deleted = false;

        private string _ims_id = @"";

        /// <summary>
        /// Tags 1 to 3 carry the three identifying strings; only non-empty values are written.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"server_ip", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string server_ip
        {
            get { return _server_ip; }
            set { _server_ip = value; }
        }

        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"service_name", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string service_name
        {
            get { return _service_name; }
            set { _service_name = value; }
        }

        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"db_user", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string db_user
        {
            get { return _db_user; }
            set { _db_user = value; }
        }

        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Timestamp timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"quarantine_until", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Timestamp quarantine_until
        {
            get { return _quarantine_until; }
            set { _quarantine_until = value; }
        }

        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"allow_until", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Timestamp allow_until
        {
            get { return _allow_until; }
            set { _allow_until = value; }
        }

        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"deleted", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(bool))]
        public bool deleted
        {
            get { return _deleted; }
            set { _deleted = value; }
        }

        /// <summary>
        /// ims_id follows the same empty-string rule as the other strings, under tag 8.
        /// </summary>
        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"ims_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string ims_id
        {
            get { return _ims_id; }
            set { _ims_id = value; }
        }
        /// <summary>
        /// Unknown-field store, handled the same way as in Console_Command.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// A batch of quarantine entries plus metadata. incremental, ack_num and list_omitted are
    /// carried beside the list, and this class attaches no behaviour to them.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"QuarantineList")]
    public class QuarantineList : global::ProtoBuf.IExtensible
    {

        /// <summary>
        /// Getter-only repeated field: deserialization appends into this list, and each entry is
        /// written as a separate tag-1 block.
        /// </summary>
        private readonly List<ConnectionQuarantine> _quarantineItem = new List<ConnectionQuarantine>();

        private Timestamp _timestamp = null;

        private bool _incremental = false;

        /// <summary>
        /// The (long)0 initializer matches DefaultValue(default(long)), so an ack_num of 0 is
        /// omitted and an absent field reads back as 0.
        /// </summary>
        private long _ack_num = (long)0;

        private bool _list_omitted = false;

        [global::ProtoBuf.ProtoMember(1, Name=@"quarantineItem", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<ConnectionQuarantine> quarantineItem
        {
            get { return _quarantineItem; }
        }

        /// <summary>
        /// Embedded Timestamp under tag 2; null omits it.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Timestamp timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

        /// <summary>
        /// incremental and list_omitted are written only when true, under tags 3 and 5.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"incremental", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(bool))]
        public bool incremental
        {
            get { return _incremental; }
            set { _incremental = value; }
        }

        /// <summary>
        /// TwosComplement stores ack_num as an ordinary varint: 300 is written as key 0x20 then
        /// 0xAC 0x02. A negative value takes ten bytes because its sign bits fill all 64 bits.
        /// </summary>
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"ack_num", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(long))]
        public long ack_num
        {
            get { return _ack_num; }
            set { _ack_num = value; }
        }

        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"list_omitted", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(bool))]
        public bool list_omitted
        {
            get { return _list_omitted; }
            set { _list_omitted = value; }
        }
        /// <summary>
        /// Unknown-field store; it also keeps any fields with unknown tags inside a nested
        /// QuarantineList.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }


    /// <summary>
    /// A policy response that can carry a thread token, two identifier strings, a destination unit,
    /// an optional QuarantineList and a current_time Timestamp. Every member is optional.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"STAP_Policy_Response")]
    public class STAP_Policy_Response : global::ProtoBuf.IExtensible
    {

        /// <summary>
        /// Initialized to STAP_TERMINATE to match the DefaultValue on type. A STAP_TERMINATE
        /// response therefore writes no type field, and a reader that finds none keeps this
        /// initializer, so the value survives the round trip. Changing only one of the two would
        /// make an omitted type decode as something else.
        /// </summary>
        private STAP_Policy_Response.Type _type = STAP_Policy_Response.Type.STAP_TERMINATE;

        /// <summary>
        /// thread_token starts at 0, which matches its DefaultValue, so a zero token is not
        /// written.
        /// </summary>
        private uint _thread_token = (uint)0;

        private string _mvsSystemName = "";

        private string _db2SubsystemId = "";

        private Unit_Identifier _destination = null;

        private QuarantineList _quarantineList = null;

        private Timestamp _current_time = null;

        /// <summary>
        /// Wire values are the explicit numbers 1 to 3; STAP_TERMINATE, as value 1, is also the
        /// default of type.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name=@"Type")]
            public enum Type
            {
                    
                [global::ProtoBuf.ProtoEnum(Name=@"STAP_TERMINATE", Value=1)]
                STAP_TERMINATE = 1,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"QUARANTINE", Value=2)]
                QUARANTINE = 2,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"QUARANTINE_CHANGED", Value=3)]
                QUARANTINE_CHANGED = 3
            }
    
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(STAP_Policy_Response.Type.STAP_TERMINATE)]
        public STAP_Policy_Response.Type type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// A uint with TwosComplement is a plain varint of at most five bytes after the key; 0 is
        /// not written.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"thread_token", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(uint))]
        public uint thread_token
        {
            get { return _thread_token; }
            set { _thread_token = value; }
        }

        /// <summary>
        /// mvsSystemName and db2SubsystemId start as empty strings, so they are written only when
        /// non-empty.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"mvsSystemName", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string mvsSystemName
        {
            get { return _mvsSystemName; }
            set { _mvsSystemName = value; }
        }

        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"db2SubsystemId", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string db2SubsystemId
        {
            get { return _db2SubsystemId; }
            set { _db2SubsystemId = value; }
        }

        /// <summary>
        /// Same Unit_Identifier type as Console_Command.destination, but optional here under tag 5:
        /// null omits it.
        /// </summary>
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"destination", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Unit_Identifier destination
        {
            get { return _destination; }
            set { _destination = value; }
        }

        /// <summary>
        /// The nested QuarantineList, with all its entries, is written as one length-prefixed block
        /// under tag 6; null omits it.
        /// </summary>
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"quarantineList", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public QuarantineList quarantineList
        {
            get { return _quarantineList; }
            set { _quarantineList = value; }
        }

        /// <summary>
        /// current_time is a separate Timestamp from any timestamp inside quarantineList; both can
        /// be set independently.
        /// </summary>
        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"current_time", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Timestamp current_time
        {
            get { return _current_time; }
            set { _current_time = value; }
        }
        /// <summary>
        /// Unknown-field store for this response.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Envelope for every data-source message kind: type names the kind, and each kind has its own
    /// optional member, all null by default. Nothing in this class ties type to the member that is
    /// filled, so the sender sets both.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Guard_ds_message")]
    public class Guard_ds_message : global::ProtoBuf.IExtensible
    {

        /// <summary>
        /// No initializer, so _type starts at 0, a number no Type member uses; as a required
        /// member, type is written even then.
        /// </summary>
        private Guard_ds_message.Type _type;

        private Handshake _handshake = null;

        private Ping _ping = null;

        private Session_start _session_start = null;

        private Session_end _session_end = null;

        private Client_request _client_request = null;

        private Server_reply _server_reply = null;

        private Error_msg _error_msg = null;

        private Interception_policy _interception_policy = null;

        private Opaque_session_data _opaque_session_data = null;

        private Monitor_session _monitor_session = null;

        private Exception _exception = null;

        private ICAP _icap = null;

        private Agent_config _config = null;

        /// <summary>
        /// sequence and instance_id start at 0, equal to their DefaultValue, so zero values are
        /// omitted.
        /// </summary>
        private uint _sequence = (uint)0;

        /// <summary>
        /// more starts false, so it reaches the wire only when a sender sets it.
        /// </summary>
        private bool _more = false;

        private Parser_request _parse = null;

        private Collector_feature _collector_feature = null;

        private System_i_raw _system_i_raw = null;

        private Gdm_app_data _gdm_app_data = null;

        private QueryRewrite_preview_request _qrw_preview_request = null;

        private QueryRewrite_preview_reply _qrw_preview_result = null;

        private FSM_AlertFileOpen _fsm_open = null;

        private FSM_AlertFileData _fsm_data = null;

        private FSM_AlertFileClose _fsm_close = null;

        private STAP_Policy_Response _stap_policy_response = null;

        private Console_Command _console_command = null;

        private uint _instance_id = (uint)0;

        private FAM_rules _fam_rules = null;

        /// <summary>
        /// Values run from 1 to 24 and then 26, with no member for 25. Enum numbers are separate
        /// from the ProtoMember tags below: CONSOLE_COMMAND is 24 while console_command uses tag
        /// 28.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name=@"Type")]
            public enum Type
            {
                    
                [global::ProtoBuf.ProtoEnum(Name=@"HANDSHAKE", Value=1)]
                HANDSHAKE = 1,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"PING", Value=2)]
                PING = 2,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"ERROR_MSG", Value=3)]
                ERROR_MSG = 3,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"SESSION_START", Value=4)]
                SESSION_START = 4,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"SESSION_END", Value=5)]
                SESSION_END = 5,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"CLIENT_REQUEST", Value=6)]
                CLIENT_REQUEST = 6,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"SERVER_REPLY", Value=7)]
                SERVER_REPLY = 7,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"POLICY_RULES", Value=8)]
                POLICY_RULES = 8,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"SESSION_DATA", Value=9)]
                SESSION_DATA = 9,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"MONITOR_SESSION", Value=10)]
                MONITOR_SESSION = 10,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"EXCEPTION", Value=11)]
                EXCEPTION = 11,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"ICAP", Value=12)]
                ICAP = 12,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"CONFIG", Value=13)]
                CONFIG = 13,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"PARSE", Value=14)]
                PARSE = 14,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"COLLECTOR_FEATURE", Value=15)]
                COLLECTOR_FEATURE = 15,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"SYSTEM_I_RAW", Value=16)]
                SYSTEM_I_RAW = 16,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"GDM_APP_DATA", Value=17)]
                GDM_APP_DATA = 17,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"QUERYREWRITE_PREVIEW", Value=18)]
                QUERYREWRITE_PREVIEW = 18,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"FSM_TEMPLATES", Value=19)]
                FSM_TEMPLATES = 19,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"FSM_ALERT_FILE_OPEN", Value=20)]
                FSM_ALERT_FILE_OPEN = 20,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"FSM_ALERT_FILE_DATA", Value=21)]
                FSM_ALERT_FILE_DATA = 21,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"FSM_ALERT_FILE_CLOSE", Value=22)]
                FSM_ALERT_FILE_CLOSE = 22,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"STAP_POLICY_RESPONSE", Value=23)]
                STAP_POLICY_RESPONSE = 23,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"CONSOLE_COMMAND", Value=24)]
                CONSOLE_COMMAND = 24,
                        
                [global::ProtoBuf.ProtoEnum(Name=@"FAM_RULES", Value=26)]
                FAM_RULES = 26
            }
    
        /// <summary>
        /// Tag 1 is required and written as a varint: a PING envelope begins with bytes 0x08 0x02.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public Type type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Each payload from here to config is an embedded message under its own tag, 2 through 14
        /// in declaration order; a null member is skipped entirely.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"handshake", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Handshake handshake
        {
            get { return _handshake; }
            set { _handshake = value; }
        }

        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"ping", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Ping ping
        {
            get { return _ping; }
            set { _ping = value; }
        }

        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"session_start", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Session_start session_start
        {
            get { return _session_start; }
            set { _session_start = value; }
        }

        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"session_end", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Session_end session_end
        {
            get { return _session_end; }
            set { _session_end = value; }
        }

        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"client_request", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Client_request client_request
        {
            get { return _client_request; }
            set { _client_request = value; }
        }

        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"server_reply", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Server_reply server_reply
        {
            get { return _server_reply; }
            set { _server_reply = value; }
        }

        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"error_msg", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Error_msg error_msg
        {
            get { return _error_msg; }
            set { _error_msg = value; }
        }

        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"interception_policy", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Interception_policy interception_policy
        {
            get { return _interception_policy; }
            set { _interception_policy = value; }
        }

        [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"opaque_session_data", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Opaque_session_data opaque_session_data
        {
            get { return _opaque_session_data; }
            set { _opaque_session_data = value; }
        }

        [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"monitor_session", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Monitor_session monitor_session
        {
            get { return _monitor_session; }
            set { _monitor_session = value; }
        }

        /// <summary>
        /// This Exception is guard.datasource.Exception: a type of the message's own namespace
        /// wins over the System import.
        /// </summary>
        [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"exception", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Exception exception
        {
            get { return _exception; }
            set { _exception = value; }
        }

        [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name=@"icap", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public ICAP icap
        {
            get { return _icap; }
            set { _icap = value; }
        }

        [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name=@"config", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Agent_config config
        {
            get { return _config; }
            set { _config = value; }
        }

        /// <summary>
        /// Varint under tag 15. Because 0 is the default and is not written, a reader cannot tell
        /// an explicit 0 from an absent sequence.
        /// </summary>
        [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name=@"sequence", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(uint))]
        public uint sequence
        {
            get { return _sequence; }
            set { _sequence = value; }
        }

        /// <summary>
        /// The field is omitted while false, so tag 16 appears only when more is true.
        /// </summary>
        [global::ProtoBuf.ProtoMember(16, IsRequired = false, Name=@"more", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(bool))]
        public bool more
        {
            get { return _more; }
            set { _more = value; }
        }

        /// <summary>
        /// Tags 17 to 22 continue the optional embedded payloads: parse, collector_feature,
        /// system_i_raw, gdm_app_data and the two query-rewrite messages.
        /// </summary>
        [global::ProtoBuf.ProtoMember(17, IsRequired = false, Name=@"parse", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Parser_request parse
        {
            get { return _parse; }
            set { _parse = value; }
        }

        [global::ProtoBuf.ProtoMember(18, IsRequired = false, Name=@"collector_feature", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Collector_feature collector_feature
        {
            get { return _collector_feature; }
            set { _collector_feature = value; }
        }

        [global::ProtoBuf.ProtoMember(19, IsRequired = false, Name=@"system_i_raw", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public System_i_raw system_i_raw
        {
            get { return _system_i_raw; }
            set { _system_i_raw = value; }
        }

        [global::ProtoBuf.ProtoMember(20, IsRequired = false, Name=@"gdm_app_data", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Gdm_app_data gdm_app_data
        {
            get { return _gdm_app_data; }
            set { _gdm_app_data = value; }
        }

        [global::ProtoBuf.ProtoMember(21, IsRequired = false, Name=@"qrw_preview_request", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public QueryRewrite_preview_request qrw_preview_request
        {
            get { return _qrw_preview_request; }
            set { _qrw_preview_request = value; }
        }

        [global::ProtoBuf.ProtoMember(22, IsRequired = false, Name=@"qrw_preview_result", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public QueryRewrite_preview_reply qrw_preview_result
        {
            get { return _qrw_preview_result; }
            set { _qrw_preview_result = value; }
        }

        /// <summary>
        /// No member uses tag 23; tags 24 to 26 hold the three FSM alert payloads.
        /// </summary>
        [global::ProtoBuf.ProtoMember(24, IsRequired = false, Name=@"fsm_open", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public FSM_AlertFileOpen fsm_open
        {
            get { return _fsm_open; }
            set { _fsm_open = value; }
        }

        [global::ProtoBuf.ProtoMember(25, IsRequired = false, Name=@"fsm_data", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public FSM_AlertFileData fsm_data
        {
            get { return _fsm_data; }
            set { _fsm_data = value; }
        }

        [global::ProtoBuf.ProtoMember(26, IsRequired = false, Name=@"fsm_close", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public FSM_AlertFileClose fsm_close
        {
            get { return _fsm_close; }
            set { _fsm_close = value; }
        }

        /// <summary>
        /// Carries the full STAP_Policy_Response, including any nested QuarantineList, under tag
        /// 27.
        /// </summary>
        [global::ProtoBuf.ProtoMember(27, IsRequired = false, Name=@"stap_policy_response", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public STAP_Policy_Response stap_policy_response
        {
            get { return _stap_policy_response; }
            set { _stap_policy_response = value; }
        }

        [global::ProtoBuf.ProtoMember(28, IsRequired = false, Name=@"console_command", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Console_Command console_command
        {
            get { return _console_command; }
            set { _console_command = value; }
        }

        /// <summary>
        /// Varint under tag 29; an instance_id of 0 is not written.
        /// </summary>
        [global::ProtoBuf.ProtoMember(29, IsRequired = false, Name=@"instance_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(uint))]
        public uint instance_id
        {
            get { return _instance_id; }
            set { _instance_id = value; }
        }

        /// <summary>
        /// No member uses tag 30, and fam_rules uses 31. Tags identify fields on the wire, so any
        /// new member must take a number not already used in this contract.
        /// </summary>
        [global::ProtoBuf.ProtoMember(31, IsRequired = false, Name=@"fam_rules", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public FAM_rules fam_rules
        {
            get { return _fam_rules; }
            set { _fam_rules = value; }
        }
        /// <summary>
        /// Unknown-field store for the envelope; it keeps fields with tags this contract lacks,
        /// such as 23 or 30, across a read-then-write round trip.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }


    /// <summary>
    /// Wrapper around one optional Guard_ds_message under tag 1. With msg null, an Event writes
    /// nothing beyond any stored extension data.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Event")]
    public class Event : global::ProtoBuf.IExtensible
    {

        private Guard_ds_message _msg = null;

        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"msg", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Guard_ds_message msg
        {
            get { return _msg; }
            set { _msg = value; }
        }
        /// <summary>
        /// Unknown-field store for the wrapper itself; the nested message keeps its own.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
