using System.Collections.Generic;
using ELBETO.UniversalProgrammer.Base;

namespace ELBETO.UniversalProgrammer.Core.SAM
{
    /// <summary>
    /// An encoder's keys as KeySetForm.CreateNewKeySet works on them: the custom keys and key set
    /// items already known, plus the key sets and custom keys created since (to be uploaded with
    /// KeySetForm.UploadNewKeySet).
    /// </summary>
    public class EncoderKeyReference
    {
        public EncoderKeyReference()
            : this(new List<Key>(), new List<KeySetItem>())
        {
        }

        public EncoderKeyReference(IList<Key> customerKeys, IList<KeySetItem> keySetItems)
        {
            CustomerKeys = customerKeys ?? new List<Key>();
            KeySetItems = keySetItems ?? new List<KeySetItem>();
            NewKeySets = new SortedList<string, List<KeyGridItem>>();
            NewCustomerKeys = new List<Key>();
        }

        /// <summary>
        /// Custom keys on the encoder; keys created in KeySetForm are added here too.
        /// </summary>
        public IList<Key> CustomerKeys { get; private set; }

        /// <summary>
        /// Items of the key sets already on the encoder (their names are taken).
        /// </summary>
        public IList<KeySetItem> KeySetItems { get; private set; }

        /// <summary>
        /// Key sets created but not yet uploaded, by name.
        /// </summary>
        public SortedList<string, List<KeyGridItem>> NewKeySets { get; private set; }

        /// <summary>
        /// Custom keys created but not yet uploaded.
        /// </summary>
        public List<Key> NewCustomerKeys { get; private set; }
    }
}
