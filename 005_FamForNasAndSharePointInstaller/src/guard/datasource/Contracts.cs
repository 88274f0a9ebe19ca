// Message contracts the other guard.datasource files name and no file of the tree defines. Their fields are not
// known from the tree (nothing reads them), so each is an extensible message with no known fields: unknown fields
// received on the wire are kept in the extension object and written back unchanged.
namespace guard.datasource
{
    /// <summary>
    /// One sentence of a parsed GDM construct (GDM_construct.sentences).
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"GDM_sentence")]
    public class GDM_sentence : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Names the unit a Console_Command is addressed to.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Unit_Identifier")]
    public class Unit_Identifier : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Debug settings carried by a UNIT_DEBUG Console_Command.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Unit_Debug")]
    public class Unit_Debug : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// One data status entry of a DATA_STATUS Console_Command.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Data_Status")]
    public class Data_Status : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Interception policy payload of a Guard_ds_message.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Interception_policy")]
    public class Interception_policy : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Session data a data source passes through unread.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Opaque_session_data")]
    public class Opaque_session_data : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Monitored session payload of a Guard_ds_message.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Monitor_session")]
    public class Monitor_session : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Exception report payload of a Guard_ds_message (tag 12); a wire message, not System.Exception.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Exception")]
    public class Exception : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Collector feature payload of a Guard_ds_message.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Collector_feature")]
    public class Collector_feature : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Raw System i payload of a Guard_ds_message.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"System_i_raw")]
    public class System_i_raw : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// GDM application data payload of a Guard_ds_message.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Gdm_app_data")]
    public class Gdm_app_data : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// File-open alert of the file system monitor.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"FSM_AlertFileOpen")]
    public class FSM_AlertFileOpen : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// File-data alert of the file system monitor.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"FSM_AlertFileData")]
    public class FSM_AlertFileData : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// File-close alert of the file system monitor.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"FSM_AlertFileClose")]
    public class FSM_AlertFileClose : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// File activity monitoring rules pushed to a data source.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"FAM_rules")]
    public class FAM_rules : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// One field of a parsed GDM sentence; Origin tells where a field value came from
    /// (GDM_construct field origins are sent as their numbers).
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"GDM_field")]
    public class GDM_field : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;

        [global::ProtoBuf.ProtoContract(Name=@"Origin")]
        public enum Origin
        {
        }

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }
}
