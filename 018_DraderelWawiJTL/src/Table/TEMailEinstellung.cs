/*
 * Maps tEMailEinstellung, a settings table with SMTP server, login, sender and BCC values plus
 * SigPortal, SigBefehl and SMIME settings, to typed properties. Each property reads or writes one
 * slot of the base row by the ordinal of its Columns member. RegisterColumns ties each ordinal to
 * its database column name, so the enum order, the property indices and the registrations must
 * agree. No query or save happens here; rows are loaded and stored through the database connector.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TEMailEinstellung : WawiTable
    {
        /// <summary>
        /// ID is ordinal 0 and is registered as kEMailEinstellungen; HasId is not overridden, so
        /// this table keeps the base class's ID handling.
        /// </summary>
        public enum Columns
        {
            ID = 0,
            Firma,
            ServerSMTP,
            PortSMTP,
            NutzernameSMTP,
            PasswortSMTP,
            Absender,
            BCC,
            Security,
            SigPortalAktiv,
            SigPortalKdNummer,
            SigPortalNutzername,
            SigPortalPasswort,
            SigPortalVerifizierung,
            SigPortalPfad,
            SigBefehlAktiv,
            SigBefehlDateiname,
            SigBefehlParameter,
            SMIMEAktiv,
            SMIMEPasswort,
            SMIMEZertifikatData
        }

        public TEMailEinstellung() : base(typeof (Columns))
        {
        }

        public override string TableName => "tEMailEinstellung";

        /// <summary>
        /// Read through GetInt32 from the kFirma key column, as are the other numeric settings
        /// below.
        /// </summary>
        public int Firma
        {
            get
            {
                return GetInt32((int) Columns.Firma);
            }
            set
            {
                this[(int) Columns.Firma] = value;
            }
        }

        public string ServerSMTP
        {
            get
            {
                return this[(int) Columns.ServerSMTP];
            }
            set
            {
                this[(int) Columns.ServerSMTP] = value;
            }
        }

        /// <summary>
        /// The port comes from nPortSMTP as a plain int; no range is enforced here, so the value is
        /// whatever the column holds.
        /// </summary>
        public int PortSMTP
        {
            get
            {
                return GetInt32((int) Columns.PortSMTP);
            }
            set
            {
                this[(int) Columns.PortSMTP] = value;
            }
        }

        public string NutzernameSMTP
        {
            get
            {
                return this[(int) Columns.NutzernameSMTP];
            }
            set
            {
                this[(int) Columns.NutzernameSMTP] = value;
            }
        }

        public string PasswortSMTP
        {
            get
            {
                return this[(int) Columns.PasswortSMTP];
            }
            set
            {
                this[(int) Columns.PasswortSMTP] = value;
            }
        }

        public string Absender
        {
            get
            {
                return this[(int) Columns.Absender];
            }
            set
            {
                this[(int) Columns.Absender] = value;
            }
        }

        public string BCC
        {
            get
            {
                return this[(int) Columns.BCC];
            }
            set
            {
                this[(int) Columns.BCC] = value;
            }
        }

        /// <summary>
        /// Security and the SigPortal, SigBefehl and SMIME flag columns below all carry the n
        /// prefix and are exposed as raw int through GetInt32, not decoded to bool. Callers
        /// therefore compare against the stored numbers themselves.
        /// </summary>
        public int Security
        {
            get
            {
                return GetInt32((int) Columns.Security);
            }
            set
            {
                this[(int) Columns.Security] = value;
            }
        }

        public int SigPortalAktiv
        {
            get
            {
                return GetInt32((int) Columns.SigPortalAktiv);
            }
            set
            {
                this[(int) Columns.SigPortalAktiv] = value;
            }
        }

        /// <summary>
        /// The c-prefixed columns map to string properties and pass straight through the row
        /// indexer, without the GetInt32 conversion used for the n columns.
        /// </summary>
        public string SigPortalKdNummer
        {
            get
            {
                return this[(int) Columns.SigPortalKdNummer];
            }
            set
            {
                this[(int) Columns.SigPortalKdNummer] = value;
            }
        }

        public string SigPortalNutzername
        {
            get
            {
                return this[(int) Columns.SigPortalNutzername];
            }
            set
            {
                this[(int) Columns.SigPortalNutzername] = value;
            }
        }

        public string SigPortalPasswort
        {
            get
            {
                return this[(int) Columns.SigPortalPasswort];
            }
            set
            {
                this[(int) Columns.SigPortalPasswort] = value;
            }
        }

        /// <summary>
        /// SigPortalVerifizierung is numeric (nSigPortalVerifizierung) and is read through GetInt32
        /// like the flags.
        /// </summary>
        public int SigPortalVerifizierung
        {
            get
            {
                return GetInt32((int) Columns.SigPortalVerifizierung);
            }
            set
            {
                this[(int) Columns.SigPortalVerifizierung] = value;
            }
        }

        public string SigPortalPfad
        {
            get
            {
                return this[(int) Columns.SigPortalPfad];
            }
            set
            {
                this[(int) Columns.SigPortalPfad] = value;
            }
        }

        /// <summary>
        /// SigBefehlAktiv belongs with SigBefehlDateiname and SigBefehlParameter, which are stored
        /// as two separate string columns; file name and parameters are not combined here.
        /// </summary>
        public int SigBefehlAktiv
        {
            get
            {
                return GetInt32((int) Columns.SigBefehlAktiv);
            }
            set
            {
                this[(int) Columns.SigBefehlAktiv] = value;
            }
        }

        public string SigBefehlDateiname
        {
            get
            {
                return this[(int) Columns.SigBefehlDateiname];
            }
            set
            {
                this[(int) Columns.SigBefehlDateiname] = value;
            }
        }

        public string SigBefehlParameter
        {
            get
            {
                return this[(int) Columns.SigBefehlParameter];
            }
            set
            {
                this[(int) Columns.SigBefehlParameter] = value;
            }
        }

        public int SMIMEAktiv
        {
            get
            {
                return GetInt32((int) Columns.SMIMEAktiv);
            }
            set
            {
                this[(int) Columns.SMIMEAktiv] = value;
            }
        }

        /// <summary>
        /// The binary column bSMIMEZertifikatData is read and written as a byte array through the
        /// indexer.
        /// </summary>
        public byte[] SMIMEZertifikatData
        {
            get
            {
                return this[(int) Columns.SMIMEZertifikatData];
            }
            set
            {
                this[(int) Columns.SMIMEZertifikatData] = value;
            }
        }

        /// <summary>
        /// Registration follows the enum order. Adding a column means adding an enum member at the
        /// matching position and registering it here; otherwise a property index points at another
        /// column.
        /// </summary>
        protected override void RegisterColumns()
        {
            // The key column name kEMailEinstellungen ends in "en", unlike the table name
            // tEMailEinstellung; queries must use it as registered.
            RegisterColumn((int) Columns.ID,"kEMailEinstellungen");
            RegisterColumn((int) Columns.Firma,"kFirma");
            RegisterColumn((int) Columns.ServerSMTP,"cServerSMTP");
            RegisterColumn((int) Columns.PortSMTP,"nPortSMTP");
            RegisterColumn((int) Columns.NutzernameSMTP,"cNutzernameSMTP");
            RegisterColumn((int) Columns.PasswortSMTP,"cPasswortSMTP");
            RegisterColumn((int) Columns.Absender,"cAbsender");
            RegisterColumn((int) Columns.BCC,"cBCC");
            RegisterColumn((int) Columns.Security,"nSecurity");
            RegisterColumn((int) Columns.SigPortalAktiv,"nSigPortalAktiv");
            RegisterColumn((int) Columns.SigPortalKdNummer,"cSigPortalKdNummer");
            RegisterColumn((int) Columns.SigPortalNutzername,"cSigPortalNutzername");
            RegisterColumn((int) Columns.SigPortalPasswort,"cSigPortalPasswort");
            RegisterColumn((int) Columns.SigPortalVerifizierung,"nSigPortalVerifizierung");
            RegisterColumn((int) Columns.SigPortalPfad,"cSigPortalPfad");
            RegisterColumn((int) Columns.SigBefehlAktiv,"nSigBefehlAktiv");
            RegisterColumn((int) Columns.SigBefehlDateiname,"cSigBefehlDateiname");
            RegisterColumn((int) Columns.SigBefehlParameter,"cSigBefehlParameter");
            RegisterColumn((int) Columns.SMIMEAktiv,"nSMIMEAktiv");
            RegisterColumn((int) Columns.SMIMEPasswort,"cSMIMEPasswort");
            RegisterColumn((int) Columns.SMIMEZertifikatData,"bSMIMEZertifikatData");
        }
    }
}
