namespace ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics {

    public partial struct SdoField {
        /// <summary>
        /// Default value has m_id zero, so default(SdoField) converts to 0.
        /// </summary>
        private ushort m_id;
        public SdoField(ushort id) {
            m_id = id;
        }
    
        /// <summary>
        /// Implicit both ways, so ushort and SdoField are interchangeable with no cast.
        /// </summary>
        public static implicit operator SdoField(ushort id) {
            return new SdoField { m_id = id }; 
        }
    
        public static implicit operator ushort(SdoField field) {
            return field.m_id;
        }
    } 
}
