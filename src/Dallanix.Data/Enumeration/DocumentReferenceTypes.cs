namespace Dallanix.Data.Enumeration
{
    /// <summary>
    /// The reference types under their older namespace: each name is the value of the same name of
    /// Dallanix.Data.DocumentReferenceTypes, so both compare with DocumentReference.Type.
    /// </summary>
    public static class DocumentReferenceTypes
    {
        public const Dallanix.Data.DocumentReferenceTypes Convert = Dallanix.Data.DocumentReferenceTypes.Convert;
        public const Dallanix.Data.DocumentReferenceTypes Reference = Dallanix.Data.DocumentReferenceTypes.Reference;
    }
}
