/*
 * Wraps the DPUruNet reader collection for COM clients, keeping the latest enumerated collection
 * so it can be released later.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace GarlaVik
{
    //
    // ################################################################
    // XReaderCollection
    // ################################################################
    //

    [ClassInterface(ClassInterfaceType.AutoDual)]
    [GuidAttribute("CAC5592F-EBA5-487C-AF8A-F35A70FAA33B")]
    public class XReaderCollection : ObjectSafety
    {
        DPUruNet.ReaderCollection m_readers = null;

        // constructors
        public XReaderCollection() { }

        /// <summary>
        /// Each call releases the collection from the previous call, enumerates the attached
        /// readers again and wraps each in a new XReader. With no readers attached, the returned
        /// list is empty.
        /// </summary>
        public System.Collections.ArrayList GetReaders()
        {
            Dispose();
            m_readers = DPUruNet.ReaderCollection.GetReaders();

            System.Collections.ArrayList readers = new System.Collections.ArrayList();

            foreach (DPUruNet.Reader reader in m_readers)
            {
                readers.Add(new XReader(reader));
            }

            return readers;
        }

        /// <summary>
        /// Does nothing before the first GetReaders call, when no collection has been obtained yet.
        /// </summary>
        public void Dispose()
        {
            if (m_readers != null)
                m_readers.Dispose();
        }
    }
}
