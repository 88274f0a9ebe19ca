#pragma warning disable 1591

namespace guard.datasource {
  
  
  #region Messages
  /// <summary>
  /// Shared time value embedded by several other messages. Only unix_time is required. The other
  /// three fields fall back to zero when absent from the wire, so a reader cannot tell an explicit
  /// zero from a field that was never sent.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Timestamp")]
  public class Timestamp : global::ProtoBuf.IExtensible {
    /// <summary>
    /// Required and FixedSize, so the field is always written as a 4-byte fixed32, even when it
    /// holds 0. It has no initializer, so a new instance carries 0 until a caller sets it.
    /// </summary>
    private uint _unix_time;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"unix_time", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint unix_time {
      get { return _unix_time; }
      set { _unix_time = value; }
    }

    /// <summary>
    /// The field initializer and the DefaultValue attribute must agree. protobuf-net omits an
    /// optional field whose value equals the DefaultValue, and a reader that finds the field
    /// missing keeps the initializer. If the two disagree, a value of 0 would be dropped on write
    /// and then read back as something else.
    /// </summary>
    private uint _usec = default(uint);
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"usec", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    [global::System.ComponentModel.DefaultValue(default(uint))]
    public uint usec
    {
      get { return _usec; }
      set { _usec = value; }
    }

    /// <summary>
    /// Signed int with FixedSize encodes as a 4-byte sfixed32. A negative offset therefore costs 4
    /// bytes, where the varint form would take 10 bytes for any negative int.
    /// </summary>
    private int _tz_min = default(int);
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"tz_min", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int tz_min
    {
      get { return _tz_min; }
      set { _tz_min = value; }
    }

    /// <summary>
    /// Follows the same default-zero and sfixed32 rules as tz_min. The field is signed, so negative
    /// values survive a round trip unchanged.
    /// </summary>
    private int _tz_dst = default(int);
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"tz_dst", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int tz_dst
    {
      get { return _tz_dst; }
      set { _tz_dst = value; }
    }
    /// <summary>
    /// Lazily created holder for unknown fields. GetExtensionObject passes it by ref so that
    /// protobuf-net can allocate it on first need when createIfMissing is true, and leave it null
    /// otherwise.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  /// <summary>
  /// Connection endpoints attached to an Application_data. All seven fields are optional and
  /// default to zero or an empty string. An instance with nothing set serializes to zero bytes.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Session_locator")]
  public class Session_locator : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// IPv4-sized addresses and the ports are all uint with FixedSize, so each non-zero value takes
    /// exactly 4 bytes on the wire. This holds for ports too, although any port fits in 16 bits.
    /// </summary>
    private uint _client_ip = default(uint);
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"client_ip", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    [global::System.ComponentModel.DefaultValue(default(uint))]
    public uint client_ip
    {
      get { return _client_ip; }
      set { _client_ip = value; }
    }

    /// <summary>
    /// The type does not restrict values to the 0 to 65535 port range. Any uint round-trips as
    /// written.
    /// </summary>
    private uint _client_port = default(uint);
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"client_port", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    [global::System.ComponentModel.DefaultValue(default(uint))]
    public uint client_port
    {
      get { return _client_port; }
      set { _client_port = value; }
    }

    private uint _server_ip = default(uint);
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"server_ip", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    [global::System.ComponentModel.DefaultValue(default(uint))]
    public uint server_ip
    {
      get { return _server_ip; }
      set { _server_ip = value; }
    }

    private uint _server_port = default(uint);
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"server_port", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    [global::System.ComponentModel.DefaultValue(default(uint))]
    public uint server_port
    {
      get { return _server_port; }
      set { _server_port = value; }
    }

    /// <summary>
    /// The flag and the two ipv6 strings are independent fields. Nothing in this class forces the
    /// flag to agree with which address fields are filled.
    /// </summary>
    private bool _is_ipv6 = default(bool);
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"is_ipv6", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool is_ipv6
    {
      get { return _is_ipv6; }
      set { _is_ipv6 = value; }
    }

    /// <summary>
    /// Defaults to an empty string rather than null, matching its DefaultValue, so an unset address
    /// reads as "" both before and after a round trip.
    /// </summary>
    private string _client_ipv6 = "";
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"client_ipv6", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string client_ipv6
    {
      get { return _client_ipv6; }
      set { _client_ipv6 = value; }
    }

    private string _server_ipv6 = "";
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"server_ipv6", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string server_ipv6
    {
      get { return _server_ipv6; }
      set { _server_ipv6 = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  /// <summary>
  /// Main payload message. Field 2 (type) and field 6 (timestamp) are required, and everything else
  /// is optional. Tags run 1 to 9 plus 20 for http_reply. Only the tag number identifies a field on
  /// the wire, so renumbering breaks compatibility with existing peers.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Application_data")]
  public class Application_data : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Wire values start at 1, so the C# default of 0 is not a member of this enum. That matters
    /// for the required type field below.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"Data_type")]
    public enum Data_type
    {
      
      [global::ProtoBuf.ProtoEnum(Name=@"TEXT", Value=1)]
      TEXT = 1,
      [global::ProtoBuf.ProtoEnum(Name=@"RAW", Value=2)]
      RAW = 2,
      [global::ProtoBuf.ProtoEnum(Name=@"CONSTRUCT", Value=3)]
      CONSTRUCT = 3
    }
  
    /// <summary>
    /// The numeric values are what travel on the wire, so none may be changed or reused. Most are
    /// single powers of two, but 200 and 216 are not, and 2048 sits out of ascending order. Do not
    /// assume a bit pattern from the value alone.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"Language_type")]
    public enum Language_type
    {
      
      [global::ProtoBuf.ProtoEnum(Name=@"FREE_TEXT", Value=4)]
      FREE_TEXT = 4,
      [global::ProtoBuf.ProtoEnum(Name=@"MSSQL", Value=8)]
      MSSQL = 8,
      [global::ProtoBuf.ProtoEnum(Name=@"SYB", Value=16)]
      SYB = 16,
      [global::ProtoBuf.ProtoEnum(Name=@"ORACLE", Value=32)]
      ORACLE = 32,
      [global::ProtoBuf.ProtoEnum(Name=@"DB2", Value=64)]
      DB2 = 64,
      [global::ProtoBuf.ProtoEnum(Name=@"INFX", Value=1024)]
      INFX = 1024,
      [global::ProtoBuf.ProtoEnum(Name=@"MYSQL", Value=8192)]
      MYSQL = 8192,
      [global::ProtoBuf.ProtoEnum(Name=@"MSSP", Value=4194304)]
      MSSP = 4194304,
      [global::ProtoBuf.ProtoEnum(Name=@"OPTIM_AUDIT", Value=8388608)]
      OPTIM_AUDIT = 8388608,
      [global::ProtoBuf.ProtoEnum(Name=@"OPTIM_REDACT", Value=2048)]
      OPTIM_REDACT = 2048,
      [global::ProtoBuf.ProtoEnum(Name=@"BIG_INSIGHTS", Value=16777216)]
      BIG_INSIGHTS = 16777216,
      [global::ProtoBuf.ProtoEnum(Name=@"FSM", Value=200)]
      FSM = 200,
      [global::ProtoBuf.ProtoEnum(Name=@"MAGEN", Value=216)]
      MAGEN = 216
    }
  
    /// <summary>
    /// The enum's C# default of 0 is not a member. The field is therefore initialised to FREE_TEXT
    /// (4), matching the DefaultValue. A message without field 1 reads back as FREE_TEXT, and a
    /// FREE_TEXT value is not written at all.
    /// </summary>
    private Application_data.Language_type _language = Application_data.Language_type.FREE_TEXT;
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"language", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(Application_data.Language_type.FREE_TEXT)]
    public Application_data.Language_type language
    {
      get { return _language; }
      set { _language = value; }
    }

    /// <summary>
    /// Required and without an initializer, a new instance holds 0, which no Data_type member maps
    /// to. Callers should set type before serializing.
    /// </summary>
    private Application_data.Data_type _type;
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public Application_data.Data_type type
    {
      get { return _type; }
      set { _type = value; }
    }

    private string _text = "";
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"text", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string text
    {
      get { return _text; }
      set { _text = value; }
    }

    /// <summary>
    /// The null default means an absent packet stays null rather than becoming an empty array.
    /// Callers reading it must check for null.
    /// </summary>
    private byte[] _packet = null;
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"packet", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public byte[] packet
    {
      get { return _packet; }
      set { _packet = value; }
    }

    private GDM_construct _construct = null;
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"construct", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public GDM_construct construct
    {
      get { return _construct; }
      set { _construct = value; }
    }

    /// <summary>
    /// Required, but the field is not created by the constructor. It stays null until a caller
    /// assigns a Timestamp instance.
    /// </summary>
    private Timestamp _timestamp;
    [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name=@"timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public Timestamp timestamp
    {
      get { return _timestamp; }
      set { _timestamp = value; }
    }

    private string _application_user = "";
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"application_user", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string application_user
    {
      get { return _application_user; }
      set { _application_user = value; }
    }

    /// <summary>
    /// Optional nested message that defaults to null and is written only when a caller assigns one.
    /// </summary>
    private Session_locator _session_locator = null;
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"session_locator", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public Session_locator session_locator
    {
      get { return _session_locator; }
      set { _session_locator = value; }
    }

    private string _variables_values = "";
    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"variables_values", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string variables_values
    {
      get { return _variables_values; }
      set { _variables_values = value; }
    }

    /// <summary>
    /// Tag 20 leaves a gap after tag 9. New fields may only use numbers that are not already
    /// assigned in this message.
    /// </summary>
    private HTTP_reply _http_reply = null;
    [global::ProtoBuf.ProtoMember(20, IsRequired = false, Name=@"http_reply", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public HTTP_reply http_reply
    {
      get { return _http_reply; }
      set { _http_reply = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  /// <summary>
  /// HTTP response details carried inside Application_data. All fields are optional, and headers
  /// are held as an ordered repeated list of name and value pairs.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"HTTP_reply")]
  public class HTTP_reply : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// One header line. Because headers are a list rather than a map, duplicate names are kept in
    /// their original order.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Header_field")]
    public class Header_field : global::ProtoBuf.IExtensible
    {
      private string _name = "";
      [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"name", DataFormat = global::ProtoBuf.DataFormat.Default)]
      [global::System.ComponentModel.DefaultValue("")]
      public string name
      {
        get { return _name; }
        set { _name = value; }
      }

      private string _value = "";
      [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"value", DataFormat = global::ProtoBuf.DataFormat.Default)]
      [global::System.ComponentModel.DefaultValue("")]
      public string value      {
        get { return _value; }
        set { _value = value; }
      }
      private global::ProtoBuf.IExtension extensionObject;
      global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
    /// <summary>
    /// An unsigned value written as a varint, so common three-digit codes take 2 bytes instead of a
    /// fixed 4.
    /// </summary>
    private uint _status_code = default(uint);
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"status_code", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(uint))]
    public uint status_code
    {
      get { return _status_code; }
      set { _status_code = value; }
    }

    /// <summary>
    /// Repeated field exposed through a getter only. Callers add to the existing list rather than
    /// replacing it. On deserialize, protobuf-net appends decoded entries to this same list, and an
    /// empty list writes nothing.
    /// </summary>
    private readonly global::System.Collections.Generic.List<HTTP_reply.Header_field> _header_field = new global::System.Collections.Generic.List<HTTP_reply.Header_field>();
    [global::ProtoBuf.ProtoMember(2, Name=@"header_field", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<HTTP_reply.Header_field> header_field
    {
      get { return _header_field; }
    }
  
    private string _content_type = "";
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"content_type", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string content_type
    {
      get { return _content_type; }
      set { _content_type = value; }
    }

    private string _content_encoding = "";
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"content_encoding", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string content_encoding
    {
      get { return _content_encoding; }
      set { _content_encoding = value; }
    }

    private string _redirect = "";
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"redirect", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string redirect
    {
      get { return _redirect; }
      set { _redirect = value; }
    }

    private string _set_cookie = "";
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"set_cookie", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string set_cookie
    {
      get { return _set_cookie; }
      set { _set_cookie = value; }
    }

    /// <summary>
    /// Body bytes with a null default, treated the same way as Application_data.packet: absent
    /// means null, not an empty array.
    /// </summary>
    private byte[] _body = null;
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"body", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public byte[] body
    {
      get { return _body; }
      set { _body = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  /// <summary>
  /// Connection handshake. Tags 1 to 4 match Ping's first four fields in both name and format. From
  /// tag 5 onward the numbering differs from Ping, so fields with the same name cannot be assumed
  /// to share a tag across the two messages.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Handshake")]
  public class Handshake : global::ProtoBuf.IExtensible
  {
    private Timestamp _timestamp;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public Timestamp timestamp
    {
      get { return _timestamp; }
      set { _timestamp = value; }
    }

    /// <summary>
    /// Required string with no initializer, so it is null on a new instance, unlike the optional
    /// strings, which start as "". Assign it before serializing.
    /// </summary>
    private string _client_identifier;
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"client_identifier", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string client_identifier
    {
      get { return _client_identifier; }
      set { _client_identifier = value; }
    }

    private string _current_master;
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"current_master", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string current_master
    {
      get { return _current_master; }
      set { _current_master = value; }
    }

    /// <summary>
    /// Required fixed32 address, always written as 4 bytes even when it is 0.
    /// </summary>
    private uint _current_master_ip;
    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"current_master_ip", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint current_master_ip
    {
      get { return _current_master_ip; }
      set { _current_master_ip = value; }
    }

    private string _vendor = "";
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"vendor", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string vendor
    {
      get { return _vendor; }
      set { _vendor = value; }
    }

    private string _product = "";
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"product", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string product
    {
      get { return _product; }
      set { _product = value; }
    }

    private string _version = "";
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"version", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string version
    {
      get { return _version; }
      set { _version = value; }
    }

    /// <summary>
    /// Each bool defaults to false and is written only when true. A reader therefore sees false
    /// both for an explicit false and for a sender that never set the flag.
    /// </summary>
    private bool _firewall = default(bool);
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"firewall", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool firewall
    {
      get { return _firewall; }
      set { _firewall = value; }
    }

    private bool _transient = default(bool);
    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"transient", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool transient
    {
      get { return _transient; }
      set { _transient = value; }
    }
  
    /// <summary>
    /// Declared between tags 9 and 10, but wire identity comes from the tag number, not from the
    /// order of declaration. Like the other lists, it has a getter only and must be filled with
    /// Add.
    /// </summary>
    private readonly global::System.Collections.Generic.List<Forwarding_configuration> _forwarding = new global::System.Collections.Generic.List<Forwarding_configuration>();
    [global::ProtoBuf.ProtoMember(13, Name=@"forwarding", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<Forwarding_configuration> forwarding
    {
      get { return _forwarding; }
    }

    private bool _sink = default(bool);
    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"sink", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool sink
    {
      get { return _sink; }
      set { _sink = value; }
    }

    private bool _policy_push = default(bool);
    [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"policy_push", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool policy_push
    {
      get { return _policy_push; }
      set { _policy_push = value; }
    }

    private bool _quarantine_push = default(bool);
    [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name=@"quarantine_push", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool quarantine_push
    {
      get { return _quarantine_push; }
      set { _quarantine_push = value; }
    }

    private string _client_type = "";
    [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name=@"client_type", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string client_type
    {
      get { return _client_type; }
      set { _client_type = value; }
    }

    /// <summary>
    /// In Handshake, is_ipv6 and current_master_ipv6 use tags 16 and 17. In Ping, the same names
    /// use tags 5 and 6.
    /// </summary>
    private bool _is_ipv6 = default(bool);
    [global::ProtoBuf.ProtoMember(16, IsRequired = false, Name=@"is_ipv6", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool is_ipv6
    {
      get { return _is_ipv6; }
      set { _is_ipv6 = value; }
    }

    private string _current_master_ipv6 = "";
    [global::ProtoBuf.ProtoMember(17, IsRequired = false, Name=@"current_master_ipv6", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string current_master_ipv6
    {
      get { return _current_master_ipv6; }
      set { _current_master_ipv6 = value; }
    }

    private bool _force_log_limited = default(bool);
    [global::ProtoBuf.ProtoMember(18, IsRequired = false, Name=@"force_log_limited", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool force_log_limited
    {
      get { return _force_log_limited; }
      set { _force_log_limited = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  /// <summary>
  /// Per-entry forwarding settings inside Handshake.forwarding: a fixed32 identifier plus two
  /// repeated string lists. An empty entry serializes to zero bytes.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Forwarding_configuration")]
  public class Forwarding_configuration : global::ProtoBuf.IExtensible
  {
    private uint _vendor_id = default(uint);
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"vendor_id", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    [global::System.ComponentModel.DefaultValue(default(uint))]
    public uint vendor_id
    {
      get { return _vendor_id; }
      set { _vendor_id = value; }
    }

    /// <summary>
    /// Repeated string field with a getter only. Duplicates and order are preserved exactly as
    /// added or read.
    /// </summary>
    private readonly global::System.Collections.Generic.List<string> _forward_messages = new global::System.Collections.Generic.List<string>();
    [global::ProtoBuf.ProtoMember(2, Name=@"forward_messages", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<string> forward_messages
    {
      get { return _forward_messages; }
    }
  
    private readonly global::System.Collections.Generic.List<string> _filter_messages = new global::System.Collections.Generic.List<string>();
    [global::ProtoBuf.ProtoMember(3, Name=@"filter_messages", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<string> filter_messages
    {
      get { return _filter_messages; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  /// <summary>
  /// Keep-alive style message that repeats the four required Handshake fields under the same tags 1
  /// to 4. Its optional IPv6 pair sits at tags 5 and 6.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Ping")]
  public class Ping : global::ProtoBuf.IExtensible
  {
    private Timestamp _timestamp;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public Timestamp timestamp
    {
      get { return _timestamp; }
      set { _timestamp = value; }
    }

    private string _client_identifier;
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"client_identifier", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string client_identifier
    {
      get { return _client_identifier; }
      set { _client_identifier = value; }
    }

    private string _current_master;
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"current_master", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string current_master
    {
      get { return _current_master; }
      set { _current_master = value; }
    }

    private uint _current_master_ip;
    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"current_master_ip", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint current_master_ip
    {
      get { return _current_master_ip; }
      set { _current_master_ip = value; }
    }

    /// <summary>
    /// Tag 5 here corresponds to tag 16 in Handshake. Data copied between the two messages must go
    /// through the properties, not through raw tag numbers.
    /// </summary>
    private bool _is_ipv6 = default(bool);
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"is_ipv6", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool is_ipv6
    {
      get { return _is_ipv6; }
      set { _is_ipv6 = value; }
    }

    private string _current_master_ipv6 = "";
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"current_master_ipv6", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string current_master_ipv6
    {
      get { return _current_master_ipv6; }
      set { _current_master_ipv6 = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  /// <summary>
  /// Status report: a required text, a required level and a required Timestamp, with no optional
  /// fields.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Error_msg")]
  public class Error_msg : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Starts at 0, so a new Error_msg, whose level is never initialised, defaults to INFO, which
    /// is a valid member.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"Error_level")]
    public enum Error_level
    {
      
      [global::ProtoBuf.ProtoEnum(Name=@"INFO", Value=0)]
      INFO = 0,
      [global::ProtoBuf.ProtoEnum(Name=@"WARNING", Value=1)]
      WARNING = 1,
      [global::ProtoBuf.ProtoEnum(Name=@"ERROR", Value=2)]
      ERROR = 2,
      [global::ProtoBuf.ProtoEnum(Name=@"FATAL", Value=3)]
      FATAL = 3,
      [global::ProtoBuf.ProtoEnum(Name=@"DIAG", Value=4)]
      DIAG = 4
    }
  
    /// <summary>
    /// Required string left null on construction. Assign it before serializing.
    /// </summary>
    private string _msg;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"msg", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string msg
    {
      get { return _msg; }
      set { _msg = value; }
    }

    /// <summary>
    /// Enum written as a varint. With IsRequired set, the level is emitted even when it is INFO
    /// (0).
    /// </summary>
    private Error_msg.Error_level _level;
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"level", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public Error_msg.Error_level level
    {
      get { return _level; }
      set { _level = value; }
    }

    /// <summary>
    /// Required nested Timestamp that starts as null, as in the other messages that embed one.
    /// </summary>
    private Timestamp _timestamp;
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public Timestamp timestamp
    {
      get { return _timestamp; }
      set { _timestamp = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  #endregion
  
}

#pragma warning restore 1591
