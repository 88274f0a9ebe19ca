/*
 * Describes a parsed SQL request as a protobuf-net message: the raw and full SQL text, a validity
 * flag, a statement type number and an ordered list of sentence records.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace guard.datasource
{
    [Serializable, ProtoContract(Name="GDM_construct")]
    public class GDM_construct : IExtensible
    {
        /// <summary>
        /// Created lazily by Extensible when createIfMissing is true; it holds undeclared wire
        /// fields so they survive a read and re-write.
        /// </summary>
        private IExtension extensionObject;
        /// <summary>
        /// Get-only and readonly, so callers and deserialization add to this one list rather than
        /// replacing it, and it is never null.
        /// </summary>
        private readonly List<GDM_sentence> _sentences = new List<GDM_sentence>();
        private string _original_sql = "";
        private string _full_sql = "";
        private bool _is_valid = true;
        private int _statement_type = 0;

        [ProtoMember(1, Name="sentences", DataFormat = DataFormat.Default)]
        public List<GDM_sentence> sentences
        {
            get { return this._sentences; }
        }
  
        /// <summary>
        /// The DefaultValue must match the field initializer: a value equal to the default is not
        /// written, and a reader then keeps the initializer.
        /// </summary>
        [DefaultValue("")]
        [ProtoMember(2, IsRequired = false, Name="original_sql", DataFormat = DataFormat.Default)]
        public string original_sql
        {
            get { return this._original_sql; }
            set { this._original_sql = value; }
        }
  
        [DefaultValue("")]
        [ProtoMember(3, IsRequired = false, Name="full_sql", DataFormat = DataFormat.Default)]
        public string full_sql
        {
            get { return this._full_sql; }
            set { this._full_sql = value; }
        }

        /// <summary>
        /// Because true is the default, a fresh object reads back as valid.
        /// </summary>
        [DefaultValue(true)]
        [ProtoMember(4, IsRequired = false, Name="is_valid", DataFormat = DataFormat.Default)]
        public bool is_valid
        {
            get { return this._is_valid; }
            set { this._is_valid = value; }
        }

        /// <summary>
        /// TwosComplement means plain varint encoding, so a negative statement_type takes ten bytes
        /// on the wire.
        /// </summary>
        [DefaultValue((int) 0)]
        [ProtoMember(5, IsRequired = false, Name="statement_type", DataFormat = DataFormat.TwosComplement)]
        public int statement_type
        {
            get { return this._statement_type; }
            set { this._statement_type = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
    }
}
