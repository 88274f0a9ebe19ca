/*
 * Defines the protobuf-net message types for one serialized exchange: an ICAP-style message with a
 * body and header lines, agent configuration made of named sections of name/value pairs, a parse
 * tree of sentences, objects, fields and expressions located by position ranges, and request/reply
 * pairs for parsing text and previewing query rewrites. Each class keeps plain backing fields
 * behind properties tagged with ProtoMember numbers, and the serializer walks them by tag, so
 * messages nest on the wire the way they nest in memory. Scalar and nested members use
 * DefaultValue so that a value equal to its default is not written. Repeated members are get-only
 * lists that the reader fills in place, and every class keeps an extension store so that unknown
 * tags it reads are written back out.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using System.ComponentModel;

namespace guard.datasource
{
    /// <summary>
    /// The tag numbers in each ProtoMember identify a field on the wire; property names and
    /// declaration order do not. Renumbering or reusing a tag makes peers built from different
    /// copies of this class read each other's values into the wrong members.
    /// </summary>
    [Serializable, ProtoContract(Name = @"ICAP")]
    public class ICAP : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// Holds tags this class does not declare. protobuf-net keeps them here while reading and
        /// writes them back when serializing, so a message passed through keeps fields this class
        /// does not know.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;

        /// <summary>
        /// Each initializer below matches the DefaultValue on its property, and the two must stay
        /// paired. protobuf-net omits a value equal to DefaultValue when writing, and a reader that
        /// finds no tag keeps the initializer. For example, type = OPTIONS is sent as nothing and
        /// comes back as OPTIONS. If the two disagreed, an omitted value would arrive changed.
        /// </summary>
        private ICAP.Type _type = ICAP.Type.OPTIONS;
        private byte[] _body = null;
        private bool _eof = false;
        /// <summary>
        /// The header lists are readonly and have no setters, so they are never null. The
        /// serializer appends decoded entries to the existing list instead of replacing it, which
        /// means callers add lines but cannot swap the list.
        /// </summary>
        private readonly List<string> _req_header = new List<string>();
        private readonly List<string> _resp_header = new List<string>();
        private string _client_ip = "";
        private string _client_username = "";
        private string _server_ip = "";
        private string _user_agent = "";
        private string _server_hostname = "";
        private string _url = "";
        private string _content_type = "";
        private string _referer = "";

        /// <summary>
        /// The wire values are 1, 2 and 4, and no member has the value 0 or 3. Because the field
        /// defaults to OPTIONS, a message whose type is OPTIONS carries no type tag at all.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name = @"Type")]
        public enum Type
        {

            [global::ProtoBuf.ProtoEnum(Name = @"OPTIONS", Value = 1)]
            OPTIONS = 1,

            [global::ProtoBuf.ProtoEnum(Name = @"REQMOD", Value = 2)]
            REQMOD = 2,

            [global::ProtoBuf.ProtoEnum(Name = @"RESPMOD", Value = 4)]
            RESPMOD = 4,
        }        
          

        /// <summary>
        /// TwosComplement writes the enum's numeric value as a plain varint under tag 1.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(Type.OPTIONS)]
        public Type type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// A null body is the default and is not written. A non-null body travels as one
        /// length-prefixed field under tag 2.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"body", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public byte[] body
        {
            get { return _body; }
            set { _body = value; }
        }

        /// <summary>
        /// false is the default, so only an eof of true is put on the wire. A reader that finds no
        /// tag 3 gets false from the initializer.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"eof", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(false)]
        public bool eof
        {
            get { return _eof; }
            set { _eof = value; }
        }

        /// <summary>
        /// Each header entry is written as its own tag-4 item (tag 5 for response headers) in list
        /// order. An empty list writes nothing, so an empty list and an absent one look the same to
        /// a reader.
        /// </summary>
        [global::ProtoBuf.ProtoMember(4, Name = @"req_header", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<string> req_header
        {
            get { return _req_header; }
        }

        [global::ProtoBuf.ProtoMember(5, Name = @"resp_header", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<string> resp_header
        {
            get { return _resp_header; }
        }

        /// <summary>
        /// The client, server and request strings all default to "". An empty string is therefore
        /// not written, and an absent field reads back as "".
        /// </summary>
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"client_ip", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string client_ip
        {
            get { return _client_ip; }
            set { _client_ip = value; }
        }

        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"client_username", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string client_username
        {
            get { return _client_username; }
            set { _client_username = value; }
        }

        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"server_ip", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string server_ip
        {
            get { return _server_ip; }
            set { _server_ip = value; }
        }

        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name = @"user_agent", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string user_agent
        {
            get { return _user_agent; }
            set { _user_agent = value; }
        }

        [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name = @"server_hostname", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string server_hostname
        {
            get { return _server_hostname; }
            set { _server_hostname = value; }
        }

        [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name = @"url", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string url
        {
            get { return _url; }
            set { _url = value; }
        }

        [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name = @"content_type", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string content_type
        {
            get { return _content_type; }
            set { _content_type = value; }
        }

        [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name = @"referer", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string referer
        {
            get { return _referer; }
            set { _referer = value; }
        }

        /// <summary>
        /// protobuf-net reaches the extension store through this explicit interface method. With
        /// createIfMissing false it can return null when no unknown field has been stored; with
        /// true it creates the store in the referenced field.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// One configuration parameter. Both parts default to "" and are omitted when empty, so a pair
    /// sent with an empty value arrives with value "".
    /// </summary>
    [Serializable, ProtoContract(Name = @"Name_value_pair")]
    public class Name_value_pair : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        private string _name = "";
        private string _value = "";

        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"name", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"value", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string value
        {
            get { return _value; }
            set { _value = value; }
        }

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// A named group of parameters. Duplicate names within parameters are kept as separate entries
    /// in order, and nothing here merges or checks them.
    /// </summary>
    [Serializable, ProtoContract(Name = @"Agent_config_section")]
    public class Agent_config_section : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        private string _section_name = "";
        private readonly List<Name_value_pair> _parameters = new List<Name_value_pair>();

        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"section_name", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string section_name
        {
            get { return _section_name; }
            set { _section_name = value; }
        }

        /// <summary>
        /// Each pair is written as a length-prefixed nested message under tag 2 in list order, and
        /// the reader appends them in the same order.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, Name = @"parameters", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<Name_value_pair> parameters
        {
            get { return _parameters; }
        }

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// The top-level configuration: a client identifier, the ordered list of sections and the
    /// for_update flag.
    /// </summary>
    [Serializable, ProtoContract(Name = @"Agent_config")]
    public class Agent_config : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        private string _client_identifier = "";
        private readonly List<Agent_config_section> _sections = new List<Agent_config_section>();
        /// <summary>
        /// for_update defaults to true, unlike the other flags in this file. A true value is not
        /// written, and a reader missing tag 3 gets true from this initializer, so only an explicit
        /// false goes on the wire.
        /// </summary>
        private bool _for_update = true;

        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"client_identifier", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string client_identifier
        {
            get { return _client_identifier; }
            set { _client_identifier = value; }
        }

        [global::ProtoBuf.ProtoMember(2, Name = @"sections", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<Agent_config_section> sections
        {
            get { return _sections; }
        }

        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"for_update", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(true)]
        public bool for_update
        {
            get { return _for_update; }
            set { _for_update = value; }
        }

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }       

    /// <summary>
    /// A range given by start and end, plus an optional byte range. Nothing here checks that start
    /// is not after end or that the byte range agrees with the other range.
    /// </summary>
    [Serializable, ProtoContract(Name = @"PI_position")]
    public class PI_position : global::ProtoBuf.IExtensible
    {
        private uint _start;
        private uint _end;
        private global::ProtoBuf.IExtension extensionObject;
        private uint _byte_start = 0;
        private uint _byte_end = 0;

        /// <summary>
        /// IsRequired true puts start and end on the wire even when they are 0. byte_start and
        /// byte_end are skipped at 0, so a reader cannot tell a byte_start of 0 from one that was
        /// never set. TwosComplement on uint writes the value as an unsigned varint.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"start", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint start
        {
            get { return _start; }
            set { _start = value; }
        }

        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"end", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint end
        {
            get { return _end; }
            set { _end = value; }
        }

        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"byte_start", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue((uint)0)]
        public uint byte_start
        {
            get { return _byte_start; }
            set { _byte_start = value; }
        }

        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"byte_end", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue((uint)0)]
        public uint byte_end
        {
            get { return _byte_end; }
            set { _byte_end = value; }
        }

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// A named field in the parse output, with its own position, the position of its unaliased name
    /// and a list of origins.
    /// </summary>
    [Serializable, ProtoContract(Name = @"PI_Field")]
    public class PI_Field : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        private string _field_name = "";
        /// <summary>
        /// field_pos and unaliased_name are null by default, and a null member is not written.
        /// Readers must therefore null-check these members before reading start or end.
        /// </summary>
        private PI_position _field_pos = null;
        /// <summary>
        /// Origins are written as repeated varints, one tag-3 item per entry. They are not packed,
        /// because IsPacked is not set.
        /// </summary>
        private readonly List<GDM_field.Origin> _origins = new List<GDM_field.Origin>();
        private PI_position _unaliased_name = null;

        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"field_name", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string field_name
        {
            get { return _field_name; }
            set { _field_name = value; }
        }

        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"field_pos", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public PI_position field_pos
        {
            get { return _field_pos; }
            set { _field_pos = value; }
        }

        [global::ProtoBuf.ProtoMember(3, Name = @"origins", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public List<GDM_field.Origin> origins
        {
            get { return _origins; }
        }

        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"unaliased_name", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public PI_position unaliased_name
        {
            get { return _unaliased_name; }
            set { _unaliased_name = value; }
        }

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// A named object with its position, the position of its unaliased name and the fields that
    /// belong to it. The same PI_Field type also appears directly under PI_Sentence.
    /// </summary>
    [Serializable, ProtoContract(Name = @"PI_Object")]
    public class PI_Object : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        private string _object_name = "";
        private PI_position _object_pos = null;
        private readonly List<PI_Field> _fields = new List<PI_Field>();
        private PI_position _unaliased_name = null;

        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"object_name", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string object_name
        {
            get { return _object_name; }
            set { _object_name = value; }
        }

        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"object_pos", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public PI_position object_pos
        {
            get { return _object_pos; }
            set { _object_pos = value; }
        }

        [global::ProtoBuf.ProtoMember(3, Name = @"fields", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<PI_Field> fields
        {
            get { return _fields; }
        }

        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"unaliased_name", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public PI_position unaliased_name
        {
            get { return _unaliased_name; }
            set { _unaliased_name = value; }
        }

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Two position ranges, one for the left side and one for the right. Either may be null, and a
    /// null side is not written.
    /// </summary>
    [Serializable, ProtoContract(Name = @"PI_Expression")]
    public class PI_Expression : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        private PI_position _left_side_pos = null;
        private PI_position _right_side_pos = null;

        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"left_side_pos", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public PI_position left_side_pos
        {
            get { return _left_side_pos; }
            set { _left_side_pos = value; }
        }

        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"right_side_pos", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public PI_position right_side_pos
        {
            get { return _right_side_pos; }
            set { _right_side_pos = value; }
        }

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// A sentence of the parse tree. It holds verbs, fields, objects, expressions and nested
    /// subsentences, plus the ranges for the whole sentence and for its join and where parts.
    /// </summary>
    [Serializable, ProtoContract(Name = @"PI_Sentence")]
    public class PI_Sentence : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        private readonly List<string> _verbs = new List<string>();
        /// <summary>
        /// verbs and verbs_pos are separate lists. Nothing in this class keeps their counts equal
        /// or pairs entry i of one list with entry i of the other.
        /// </summary>
        private readonly List<PI_position> _verbs_pos = new List<PI_position>();
        private readonly List<PI_Field> _fields = new List<PI_Field>();
        private readonly List<PI_Object> _objects = new List<PI_Object>();
        /// <summary>
        /// Subsentences have the same type as their parent, so the tree can nest to any depth. The
        /// serializer recurses once per level and writes each child as a length-prefixed message
        /// inside its parent.
        /// </summary>
        private readonly List<PI_Sentence> _subsentences = new List<PI_Sentence>();
        private readonly List<PI_Expression> _expressions = new List<PI_Expression>();
        private PI_position _sentence_pos = null;
        private PI_position _join_pos = null;
        private PI_position _where_pos = null;

        [global::ProtoBuf.ProtoMember(1, Name = @"verbs", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<string> verbs
        {
            get { return _verbs; }
        }

        [global::ProtoBuf.ProtoMember(2, Name = @"verbs_pos", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<PI_position> verbs_pos
        {
            get { return _verbs_pos; }
        }

        [global::ProtoBuf.ProtoMember(3, Name = @"fields", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<PI_Field> fields
        {
            get { return _fields; }
        }

        [global::ProtoBuf.ProtoMember(4, Name = @"objects", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<PI_Object> objects
        {
            get { return _objects; }
        }

        [global::ProtoBuf.ProtoMember(5, Name = @"subsentences", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<PI_Sentence> subsentences
        {
            get { return _subsentences; }
        }

        [global::ProtoBuf.ProtoMember(7, Name = @"expressions", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<PI_Expression> expressions
        {
            get { return _expressions; }
        }

        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"sentence_pos", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public PI_position sentence_pos
        {
            get { return _sentence_pos; }
            set { _sentence_pos = value; }
        }

        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name = @"join_pos", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public PI_position join_pos
        {
            get { return _join_pos; }
            set { _join_pos = value; }
        }

        /// <summary>
        /// where_pos uses tag 6 although it is declared after tags 8 and 9. Declaration order does
        /// not affect the wire, so the tag must stay 6 for existing data to keep reading correctly.
        /// </summary>
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"where_pos", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public PI_position where_pos
        {
            get { return _where_pos; }
            set { _where_pos = value; }
        }

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// One parsed construct: its sentences plus two flat lists of ranges, constants and passwords,
    /// which are kept apart from the sentence tree.
    /// </summary>
    [Serializable, ProtoContract(Name = @"PI_Construct")]
    public class PI_Construct : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        private readonly List<PI_Sentence> _sentences = new List<PI_Sentence>();
        private readonly List<PI_position> _constants = new List<PI_position>();
        private readonly List<PI_position> _passwords = new List<PI_position>();

        [global::ProtoBuf.ProtoMember(1, Name = @"sentences", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<PI_Sentence> sentences
        {
            get { return _sentences; }
        }

        [global::ProtoBuf.ProtoMember(2, Name = @"constants", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<PI_position> constants
        {
            get { return _constants; }
        }

        [global::ProtoBuf.ProtoMember(3, Name = @"passwords", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<PI_position> passwords
        {
            get { return _passwords; }
        }

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// The result of a parse: the list of constructs, the input text echoed back, the request id,
    /// and an error string that stays "" when no error was set.
    /// </summary>
    [Serializable, ProtoContract(Name = @"Parser_result")]
    public class Parser_result : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        private readonly List<PI_Construct> _constructs = new List<PI_Construct>();
        private string _original_sql = "";
        /// <summary>
        /// parse_request_id defaults to 0 here but to 1 in Parser_request. An id of 1 is therefore
        /// omitted from a request but written in a result, and an id of 0 is the reverse. A
        /// negative id still round-trips, but as a TwosComplement varint it takes ten bytes.
        /// </summary>
        private int _parse_request_id = 0;
        private string _error = "";

        [global::ProtoBuf.ProtoMember(1, Name = @"constructs", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<PI_Construct> constructs
        {
            get { return _constructs; }
        }

        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"original_sql", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string original_sql
        {
            get { return _original_sql; }
            set { _original_sql = value; }
        }

        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"parse_request_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int parse_request_id
        {
            get { return _parse_request_id; }
            set { _parse_request_id = value; }
        }

        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"error", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string error
        {
            get { return _error; }
            set { _error = value; }
        }

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// A request to parse text. It carries the text, a request id, the language and an optional
    /// Parser_result nested inside as sql_elements.
    /// </summary>
    [Serializable, ProtoContract(Name = @"Parser_request")]
    public class Parser_request : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        private string _original_sql = "";
        /// <summary>
        /// Because the id defaults to 1, a request built without setting it carries id 1, and that
        /// value is not written.
        /// </summary>
        private int _parse_request_id = 1;
        /// <summary>
        /// language defaults to FREE_TEXT both here and in the DefaultValue. FREE_TEXT is therefore
        /// not written, and an absent tag 3 reads back as FREE_TEXT.
        /// </summary>
        private Application_data.Language_type _language = Application_data.Language_type.FREE_TEXT;
        private Parser_result _sql_elements = null;

        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"original_sql", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string original_sql
        {
            get { return _original_sql; }
            set { _original_sql = value; }
        }

        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"parse_request_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(1)]
        public int parse_request_id
        {
            get { return _parse_request_id; }
            set { _parse_request_id = value; }
        }

        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"language", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(Application_data.Language_type.FREE_TEXT)]
        public Application_data.Language_type language
        {
            get { return _language; }
            set { _language = value; }
        }

        /// <summary>
        /// sql_elements holds a whole Parser_result. Null is the default and is not written. A
        /// non-null instance, even an empty one, is sent as a nested message and comes back
        /// non-null.
        /// </summary>
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"sql_elements", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public Parser_result sql_elements
        {
            get { return _sql_elements; }
            set { _sql_elements = value; }
        }

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// A preview request: a language, the sample texts and the rewrite definition ids to try. Both
    /// lists start empty and are filled by adding to them.
    /// </summary>
    [Serializable, ProtoContract(Name = @"QueryRewrite_preview_request")]
    public class QueryRewrite_preview_request : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        private Application_data.Language_type _language = Application_data.Language_type.FREE_TEXT;
        private readonly List<string> _sample_sqls = new List<string>();
        /// <summary>
        /// Each id is a long written as a varint under tag 3. Each id carries its own tag because
        /// IsPacked is not set, and duplicate ids are kept as they are.
        /// </summary>
        private readonly List<long> _qr_definition_ids = new List<long>();

        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"language", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(Application_data.Language_type.FREE_TEXT)]
        public Application_data.Language_type language
        {
            get { return _language; }
            set { _language = value; }
        }

        [global::ProtoBuf.ProtoMember(2, Name = @"sample_sqls", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<string> sample_sqls
        {
            get { return _sample_sqls; }
        }

        [global::ProtoBuf.ProtoMember(3, Name = @"qr_definition_ids", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public List<long> qr_definition_ids
        {
            get { return _qr_definition_ids; }
        }

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// A reply to a preview request, holding a list of QR_result entries. Nothing in this code ties
    /// the count or order of the results to the request's sample_sqls.
    /// </summary>
    [Serializable, ProtoContract(Name = @"QueryRewrite_preview_reply")]
    public class QueryRewrite_preview_reply : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        private readonly List<QR_result> _qr_results = new List<QR_result>();

        [global::ProtoBuf.ProtoMember(1, Name = @"qr_results", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<QR_result> qr_results
        {
            get { return _qr_results; }
        }

        /// <summary>
        /// One preview outcome: the rewritten text, a status, a log string, and the applied
        /// definition ids wrapped in their own message.
        /// </summary>
        [Serializable]
        [global::ProtoBuf.ProtoContract(Name = @"QR_result")]
        public class QR_result : global::ProtoBuf.IExtensible
        {
            private global::ProtoBuf.IExtension extensionObject;

            private string _rewritten_sql = "";
            /// <summary>
            /// QR_NO_CHANGE is value 0 and also the default. A result with no change therefore
            /// writes no status tag, and a reader that finds none sees QR_NO_CHANGE.
            /// </summary>
            private QR_Status _qrStatus = QR_Status.QR_NO_CHANGE;
            private string _qr_log_info = "";
            private Applied_QR_Definition_IDs _applied_qr_definition_ids = null;

            [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"rewritten_sql", DataFormat = global::ProtoBuf.DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue("")]
            public string rewritten_sql
            {
                get { return _rewritten_sql; }
                set { _rewritten_sql = value; }
            }

            [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"qrStatus", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
            [global::System.ComponentModel.DefaultValue(QR_Status.QR_NO_CHANGE)]
            public QR_Status qrStatus
            {
                get { return _qrStatus; }
                set { _qrStatus = value; }
            }

            [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"qr_log_info", DataFormat = global::ProtoBuf.DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue("")]
            public string qr_log_info
            {
                get { return _qr_log_info; }
                set { _qr_log_info = value; }
            }

            [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"applied_qr_definition_ids", DataFormat = global::ProtoBuf.DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue(null)]
            public Applied_QR_Definition_IDs applied_qr_definition_ids
            {
                get { return _applied_qr_definition_ids; }
                set { _applied_qr_definition_ids = value; }
            }

            /// <summary>
            /// The values are 0, 1 and 2, and 0 is the default used above. A new status added here
            /// must take a fresh number rather than reuse one, or older readers would misread it.
            /// </summary>
            [global::ProtoBuf.ProtoContract(Name = @"QR_Status")]
            public enum QR_Status
            {

                [global::ProtoBuf.ProtoEnum(Name = @"QR_NO_CHANGE", Value = 0)]
                QR_NO_CHANGE = 0,

                [global::ProtoBuf.ProtoEnum(Name = @"QR_CHANGE", Value = 1)]
                QR_CHANGE = 1,

                [global::ProtoBuf.ProtoEnum(Name = @"QR_ERROR", Value = 2)]
                QR_ERROR = 2,
            }


            /// <summary>
            /// Wrapping the id list in its own message lets absent and empty differ. A null
            /// applied_qr_definition_ids is not written and reads back as null. A non-null instance
            /// with no ids is sent as an empty nested message and reads back as an instance with an
            /// empty list.
            /// </summary>
            [Serializable]
            [global::ProtoBuf.ProtoContract(Name = @"Applied_QR_Definition_IDs")]
            public class Applied_QR_Definition_IDs : global::ProtoBuf.IExtensible
            {
                private global::ProtoBuf.IExtension extensionObject;

                private readonly List<long> _qr_definition_ids = new List<long>();

                [global::ProtoBuf.ProtoMember(1, Name = @"qr_definition_ids", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
                public List<long> qr_definition_ids
                {
                    get { return _qr_definition_ids; }
                }

                global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
                { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
            }

            global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
        }

        /// <summary>
        /// Each nested class keeps its own extension store, so unknown tags stay with the message
        /// level where they were read and are written back at that same level.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
