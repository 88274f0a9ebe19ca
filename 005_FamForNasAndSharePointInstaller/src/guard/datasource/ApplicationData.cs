/*
 * Defines protobuf-net message contracts for database session events. Session_start nests an
 * Accessor along with a Session_locator and a Timestamp, Session_end carries the closing id and
 * time, and Bind_variable pairs a numeric type with a string value. Each class keeps private
 * backing fields behind properties whose ProtoMember numbers fix the wire layout. Optional members
 * declare a DefaultValue equal to their field initializer, because protobuf-net omits a value that
 * equals its default when writing. On reading, an absent field leaves the initializer in place.
 * Every class implements IExtensible, so unrecognised fields in incoming data are kept rather than
 * dropped.
 */
using ProtoBuf;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using IBM.Selnetec.Diagnostics;

namespace guard.datasource
{
    /// <summary>
    /// Holds the connection details of one accessor, describing the database user, the client and
    /// server machines and the protocols used. Session_start embeds it as member 4.
    /// </summary>
    [Serializable]
    [ProtoContract(Name = @"Accessor")]
    public class Accessor : IExtensible
    {
        /// <summary>
        /// Members 1 and 2 are required and have no initializer, so they stay null until the caller
        /// assigns them. Every other string below starts as "".
        /// </summary>
        private string _db_user;
        private string _server_type;
        /// <summary>
        /// Each optional string starts as "" to match its DefaultValue(""). A value left at "" is
        /// therefore not written, and a reader that finds the field absent still sees "".
        /// </summary>
        private string _server_os = "";
        private string _client_os = "";
        private string _client_hostname = "";
        private string _server_hostname = "";
        private string _comm_protocol = "";
        private string _db_protocol = "";
        private string _db_protocol_version = "";
        private string _os_user = "";
        private string _source_program = "";
        private string _client_mac = "";
        private string _server_description = "";
        private string _service_name = "";
        /// <summary>
        /// These enum initializers must stay equal to the DefaultValue on members 15 and 16. If
        /// they differed, an omitted default would read back as a different value.
        /// </summary>
        private Application_data.Language_type _language = Application_data.Language_type.FREE_TEXT;
        private Application_data.Data_type _type = Application_data.Data_type.TEXT;

        /// <summary>
        /// The number, not the property name, identifies the field on the wire. Renumbering or
        /// reusing a number breaks compatibility with data already serialized.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = @"db_user", DataFormat = DataFormat.Default)]
        public string db_user
        {
            get { return _db_user; }
            set { _db_user = value; }
        }

        [ProtoMember(2, IsRequired = true, Name = @"server_type", DataFormat = DataFormat.Default)]
        public string server_type
        {
            get { return _server_type; }
            set { _server_type = value; }
        }

        [ProtoMember(3, IsRequired = false, Name = @"server_os", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string server_os
        {
            get { return _server_os; }
            set { _server_os = value; }
        }

        [ProtoMember(4, IsRequired = false, Name = @"client_os", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string client_os
        {
            get { return _client_os; }
            set { _client_os = value; }
        }

        [ProtoMember(5, IsRequired = false, Name = @"client_hostname", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string client_hostname
        {
            get { return _client_hostname; }
            set { _client_hostname = value; }
        }

        [ProtoMember(6, IsRequired = false, Name = @"server_hostname", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string server_hostname
        {
            get { return _server_hostname; }
            set { _server_hostname = value; }
        }

        [ProtoMember(7, IsRequired = false, Name = @"comm_protocol", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string comm_protocol
        {
            get { return _comm_protocol; }
            set { _comm_protocol = value; }
        }

        [ProtoMember(8, IsRequired = false, Name = @"db_protocol", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string db_protocol
        {
            get { return _db_protocol; }
            set { _db_protocol = value; }
        }

        [ProtoMember(9, IsRequired = false, Name = @"db_protocol_version", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string db_protocol_version
        {
            get { return _db_protocol_version; }
            set { _db_protocol_version = value; }
        }

        [ProtoMember(10, IsRequired = false, Name = @"os_user", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string os_user
        {
            get { return _os_user; }
            set { _os_user = value; }
        }

        [ProtoMember(11, IsRequired = false, Name = @"source_program", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string source_program
        {
            get { return _source_program; }
            set { _source_program = value; }
        }

        [ProtoMember(12, IsRequired = false, Name = @"client_mac", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string client_mac
        {
            get { return _client_mac; }
            set { _client_mac = value; }
        }

        [ProtoMember(13, IsRequired = false, Name = @"server_description", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string server_description
        {
            get { return _server_description; }
            set { _server_description = value; }
        }

        [ProtoMember(14, IsRequired = false, Name = @"service_name", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string service_name
        {
            get { return _service_name; }
            set { _service_name = value; }
        }

        /// <summary>
        /// TwosComplement writes the enum's integer value as a plain varint. Negative values would
        /// take the full ten-byte varint form.
        /// </summary>
        [ProtoMember(15, IsRequired = false, Name = @"language", DataFormat = DataFormat.TwosComplement)]
        [DefaultValue(Application_data.Language_type.FREE_TEXT)]
        public Application_data.Language_type language
        {
            get { return _language; }
            set { _language = value; }
        }

        [ProtoMember(16, IsRequired = false, Name = @"type", DataFormat = DataFormat.TwosComplement)]
        [DefaultValue(Application_data.Data_type.TEXT)]
        public Application_data.Data_type type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Lazily holds any fields not declared on this class, so they survive a read followed by a
        /// write.
        /// </summary>
        private IExtension extensionObject;
        /// <summary>
        /// Delegates to protobuf-net's helper, which creates the extension store in the referenced
        /// field only when createIfMissing is true. Otherwise it returns the current value, which
        /// may be null.
        /// </summary>
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Opens a session. Every member is optional, so an empty instance serializes to no fields at
    /// all.
    /// </summary>
    [Serializable]
    [ProtoContract(Name = @"Session_start")]
    public class Session_start : IExtensible
    {
        /// <summary>
        /// Numeric ids default to 0 and nested messages to null. Values left at those defaults are
        /// skipped when writing.
        /// </summary>
        private long _session_id = 0L;
        /// <summary>
        /// Nested message references start null and are omitted while null. Readers must null-check
        /// them after deserializing.
        /// </summary>
        private Session_locator _session_locator = null;
        private Timestamp _timestamp = null;
        private Accessor _accessor = null;
        private string _uid_chain = "";
        /// <summary>
        /// Second session id, also defaulting to 0 so it is only written when set to a non-zero
        /// value.
        /// </summary>
        private long _prev_session_id = 0L;
        private string _process_id = "";
        private string _terminal_id = "";
        private string _db_name = "";
        private string _app_user_name = "";

        /// <summary>
        /// For example, a session_id of 0 is not emitted. A reader that finds field 1 absent keeps
        /// the initializer's 0, so the round trip still yields 0.
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name = @"session_id", DataFormat = DataFormat.TwosComplement)]
        [DefaultValue(default(long))]
        public long session_id
        {
            get { return _session_id; }
            set { _session_id = value; }
        }

        [ProtoMember(2, IsRequired = false, Name = @"session_locator", DataFormat = DataFormat.Default)]
        [DefaultValue(null)]
        public Session_locator session_locator
        {
            get { return _session_locator; }
            set { _session_locator = value; }
        }

        [ProtoMember(3, IsRequired = false, Name = @"timestamp", DataFormat = DataFormat.Default)]
        [DefaultValue(null)]
        public Timestamp timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

        [ProtoMember(4, IsRequired = false, Name = @"accessor", DataFormat = DataFormat.Default)]
        [DefaultValue(null)]
        public Accessor accessor
        {
            get { return _accessor; }
            set { _accessor = value; }
        }

        [ProtoMember(5, IsRequired = false, Name = @"uid_chain", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string uid_chain
        {
            get { return _uid_chain; }
            set { _uid_chain = value; }
        }

        [ProtoMember(6, IsRequired = false, Name = @"prev_session_id", DataFormat = DataFormat.TwosComplement)]
        [DefaultValue(default(long))]
        public long prev_session_id
        {
            get { return _prev_session_id; }
            set { _prev_session_id = value; }
        }

        [ProtoMember(7, IsRequired = false, Name = @"process_id", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string process_id
        {
            get { return _process_id; }
            set { _process_id = value; }
        }

        [ProtoMember(8, IsRequired = false, Name = @"terminal_id", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string terminal_id
        {
            get { return _terminal_id; }
            set { _terminal_id = value; }
        }

        /// <summary>
        /// Same optional-string pattern as the members above, written in single-line property form.
        /// </summary>
        [ProtoMember(9, IsRequired = false, Name = @"db_name", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string db_name { get { return _db_name; } set { _db_name = value; } }

        [ProtoMember(10, IsRequired = false, Name = @"app_user_name", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string app_user_name { get { return _app_user_name; } set { _app_user_name = value; } }

        /// <summary>
        /// Unknown-field store for Session_start, handled like the one in Accessor.
        /// </summary>
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Closes a session. Unlike Session_start, its id and timestamp are required members.
    /// </summary>
    [Serializable]
    [ProtoContract(Name = @"Session_end")]
    public class Session_end : IExtensible
    {
        /// <summary>
        /// Required members have no initializers: _session_id starts at 0 and _timestamp at null
        /// until they are set.
        /// </summary>
        private long _session_id;
        private Timestamp _timestamp;
        private Session_locator _session_locator = null;

        /// <summary>
        /// Because this member is required, it is written even when its value is 0, unlike the
        /// optional session_id in Session_start.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = @"session_id", DataFormat = DataFormat.TwosComplement)]
        public long session_id
        {
            get { return _session_id; }
            set { _session_id = value; }
        }
        /// <summary>
        /// A required nested message, so it is expected to be assigned before the instance is
        /// serialized.
        /// </summary>
        [ProtoMember(2, IsRequired = true, Name = @"timestamp", DataFormat = DataFormat.Default)]
        public Timestamp timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

        /// <summary>
        /// The only optional member here. It defaults to null and is omitted while unset.
        /// </summary>
        [ProtoMember(3, IsRequired = false, Name = @"session_locator", DataFormat = DataFormat.Default)]
        [DefaultValue(null)]
        public Session_locator session_locator
        {
            get { return _session_locator; }
            set { _session_locator = value; }
        }
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Holds one bind value. The type is kept as a raw int rather than an enum, and the value is
    /// kept as text.
    /// </summary>
    [Serializable]
    [ProtoContract(Name = @"Bind_variable")]
    public class Bind_variable : IExtensible
    {
        /// <summary>
        /// Both fields match their DefaultValue, so a type of 0 or an empty value produces no bytes
        /// on the wire.
        /// </summary>
        private int _type = 0;
        private string _value = "";

        [ProtoMember(1, IsRequired = false, Name = @"type", DataFormat = DataFormat.TwosComplement)]
        [DefaultValue(default(int))]
        public int type
        {
            get { return _type; }
            set { _type = value; }
        }

        [ProtoMember(2, IsRequired = false, Name = @"value", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string value
        {
            get { return _value; }
            set { _value = value; }
        }
        /// <summary>
        /// Unknown-field store for Bind_variable, created only when the serializer asks for it.
        /// </summary>
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
