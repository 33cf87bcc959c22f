/*
 * Records, for each computer name, which certificate files and entries exist as a combined flags
 * value. addDetails merges a new flag into that computer's single entry, and each entry exposes
 * every flag as a bool and flattens itself into an object array in a fixed column order.
 */
using System;
using System.Collections.Generic;

namespace SecurityConfigurator
{
    public class CertificateData : List<CertificateDetails>
    {
        /// <summary>
        /// Looks up the first entry with an exactly equal (case-sensitive) name, so repeated calls
        /// for one computer keep one entry; removing then re-adding moves it to the end of the
        /// list.
        /// </summary>
        public void addDetails(string ComputerName, EntryAspects aspect )
        {
            CertificateDetails p = this.Find((match)=>match.ComputerName == ComputerName);
            if (p != null)
            {
                this.Remove(p);          
            }
            if (p == null)
            {
                p = new CertificateDetails();
            }
            p.ComputerName = ComputerName;
            // Flags only accumulate here and are never cleared; e.g. an entry holding CerFile
            // (0x1) given PfxFile (0x4) becomes 0x5.
            p.aspects = p.aspects | aspect;
            this.Add(p);        

        }
     
    }

    public class CertificateDetails
    {
        public string ComputerName;
        public EntryAspects aspects;
        public bool hasCer
        {
            get { return (aspects & EntryAspects.CerFile) == EntryAspects.CerFile; }
            // Setting true ORs in the bit and false masks it out, leaving every other flag
            // unchanged; the five properties below follow the same pattern.
            set {aspects = value ? (aspects | EntryAspects.CerFile):(aspects & (~EntryAspects.CerFile)); }
        }
        public bool hasPfx
        {
            get { return (aspects & EntryAspects.PfxFile) == EntryAspects.PfxFile; }
            set { aspects = value ? (aspects | EntryAspects.PfxFile) : (aspects & (~EntryAspects.PfxFile)); }
        }
        public bool hasPvk
        {
            get { return (aspects & EntryAspects.PvkFile) == EntryAspects.PvkFile; }
            set { aspects = value ? (aspects | EntryAspects.PvkFile) : (aspects & (~EntryAspects.PvkFile)); }
        }

        public bool hasCertKeyEntry
        {
            get { return (aspects & EntryAspects.CertKeyEntry) == EntryAspects.CertKeyEntry; }
            set { aspects = value ? (aspects | EntryAspects.CertKeyEntry) : (aspects & (~EntryAspects.CertKeyEntry)); }
        }
        public bool hasServiceEntry
        {
            get { return (aspects & EntryAspects.ServiceKeyEntry) == EntryAspects.ServiceKeyEntry; }
            set { aspects = value ? (aspects | EntryAspects.ServiceKeyEntry) : (aspects & (~EntryAspects.ServiceKeyEntry)); }
        }
        public bool hasEndPointEntry
        {
            get { return (aspects & EntryAspects.EndPointKeyEntry) == EntryAspects.EndPointKeyEntry; }
            set { aspects = value ? (aspects | EntryAspects.EndPointKeyEntry) : (aspects & (~EntryAspects.EndPointKeyEntry)); }
        }

        public object[] toObjectArray()
        {
            // Column order is name, then Cer, Pfx, Pvk, which differs from the enum's bit order of
            // Cer, Pvk, Pfx.
            return new object[] {ComputerName, hasCer, hasPfx, hasPvk, hasCertKeyEntry, hasServiceEntry, hasEndPointEntry};
        }

    }

    #region enums
    /// <summary>
    /// Each member is a distinct bit, so combinations stay decodable; e.g. 0x9 is CerFile plus
    /// CertKeyEntry.
    /// </summary>
    [Flags]
    public enum EntryAspects : int
    {
        None = 0x0,
        CerFile = 0x1,
        PvkFile = 0x2,
        PfxFile = 0x4,
        CertKeyEntry = 0x8,
        ServiceKeyEntry = 0x10,
        EndPointKeyEntry = 0x20
    }
    #endregion
}
