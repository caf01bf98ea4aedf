/*
 * Maps a row of tmailversand, the mail settings, onto typed properties. These cover POP3 and SMTP
 * server, port and login fields, the sender and BCC addresses, PDF attachment options, a signature
 * and MAPI profile settings. Each property reads or writes a base WawiTable slot numbered by its
 * Columns member, and RegisterColumns binds those slots to the database column names. Text
 * settings come back through a direct string cast, ports through GetInt32 and on/off options
 * through GetByte.
 */
namespace Draderel.Wawi.JTL.Table;

public sealed class TMailversand : WawiTable
{
    public TMailversand() : base(typeof(Columns))
    {
    }

    public override string TableName => "tmailversand";

    /// <summary>
    /// The POP3 group is server, port, user and password, each in its own column.
    /// </summary>
    public string ServerPOP3 {
        get => (string) this[(int) Columns.ServerPOP3];
        set => this[(int) Columns.ServerPOP3] = value;
    }

    /// <summary>
    /// Ports are ints read through GetInt32; nothing here checks that they fall in the 0 to 65535
    /// range of a TCP port.
    /// </summary>
    public int PortNrPOP3 { get => GetInt32((int) Columns.PortNrPOP3);
        set => this[(int) Columns.PortNrPOP3] = value;
    }

    public string
        BenutzerPOP3 {
        get => (string) this[(int) Columns.BenutzerPOP3];
        set => this[(int) Columns.BenutzerPOP3] = value;
    }

    /// <summary>
    /// Passwords are handed back as the string held in the slot, exactly as read from
    /// cPasswortPOP3, and the same holds for cMAPIPasswort; this class does not transform them.
    /// </summary>
    public string
        PasswortPOP3 {
        get => (string) this[(int) Columns.PasswortPOP3];
        set => this[(int) Columns.PasswortPOP3] = value;
    }

    public string
        ServerSMTP {
        get => (string) this[(int) Columns.ServerSMTP];
        set => this[(int) Columns.ServerSMTP] = value;
    }

    public int PortNrSMTP { get => GetInt32((int) Columns.PortNrSMTP);
        set => this[(int) Columns.PortNrSMTP] = value;
    }

    public string Mail {
        get => (string) this[(int) Columns.Mail];
        set => this[(int) Columns.Mail] = value;
    }

    public string POP3BSMTP {
        get => (string) this[(int) Columns.POP3BSMTP];
        set => this[(int) Columns.POP3BSMTP] = value;
    }

    /// <summary>
    /// SMTPAuth and TLS are strings rather than byte flags, so what they mean depends on the stored
    /// text.
    /// </summary>
    public string SMTPAuth {
        get => (string) this[(int) Columns.SMTPAuth];
        set => this[(int) Columns.SMTPAuth] = value;
    }

    public string TLS {
        get => (string) this[(int) Columns.TLS];
        set => this[(int) Columns.TLS] = value;
    }

    /// <summary>
    /// PDFMail, PDFDelete, Zip and MAPIDialog are byte options returned as stored.
    /// </summary>
    public byte PDFMail { get => GetByte((int) Columns.PDFMail);
        set => this[(int) Columns.PDFMail] = value;
    }

    /// <summary>
    /// SigBefehl and MailSig are separate text columns.
    /// </summary>
    public string SigBefehl {
        get => (string) this[(int) Columns.SigBefehl];
        set => this[(int) Columns.SigBefehl] = value;
    }

    public string
        PDFPfad {
        get => (string) this[(int) Columns.PDFPfad];
        set => this[(int) Columns.PDFPfad] = value;
    }

    public string BCC {
        get => (string) this[(int) Columns.BCC];
        set => this[(int) Columns.BCC] = value;
    }

    public byte PDFDelete { get => GetByte((int) Columns.PDFDelete);
        set => this[(int) Columns.PDFDelete] = value;
    }

    public string MailSig {
        get => (string) this[(int) Columns.MailSig];
        set => this[(int) Columns.MailSig] = value;
    }

    public byte Zip { get => GetByte((int) Columns.Zip);
        set => this[(int) Columns.Zip] = value;
    }

    public string MAPIProfil {
        get => (string) this[(int) Columns.MAPIProfil];
        set => this[(int) Columns.MAPIProfil] = value;
    }

    public string MAPIPasswort {
        get => (string) this[(int) Columns.MAPIPasswort];
        set => this[(int) Columns.MAPIPasswort] = value;
    }

    public byte MAPIDialog { get => GetByte((int) Columns.MAPIDialog);
        set => this[(int) Columns.MAPIDialog] = value;
    }

    protected override void RegisterColumns()
    {
        // kMailVersand binds to the ID slot, so the inherited Id identifies the settings row.
        RegisterColumn((int) Columns.ID, "kMailVersand");
        RegisterColumn((int) Columns.ServerPOP3, "cServerPOP3");
        RegisterColumn((int) Columns.PortNrPOP3, "nPortNrPOP3");
        RegisterColumn((int) Columns.BenutzerPOP3, "cBenutzerPOP3");
        RegisterColumn((int) Columns.PasswortPOP3, "cPasswortPOP3");
        RegisterColumn((int) Columns.ServerSMTP, "cServerSMTP");
        RegisterColumn((int) Columns.PortNrSMTP, "nPortNrSMTP");
        RegisterColumn((int) Columns.Mail, "cMail");
        RegisterColumn((int) Columns.POP3BSMTP, "cPOP3BSMTP");
        RegisterColumn((int) Columns.SMTPAuth, "cSMTPAuth");
        RegisterColumn((int) Columns.TLS, "cTLS");
        RegisterColumn((int) Columns.PDFMail, "nPDFMail");
        RegisterColumn((int) Columns.SigBefehl, "cSigBefehl");
        RegisterColumn((int) Columns.PDFPfad, "cPDFPfad");
        RegisterColumn((int) Columns.BCC, "cBCC");
        RegisterColumn((int) Columns.PDFDelete, "nPDFDelete");
        RegisterColumn((int) Columns.MailSig, "cMailSig");
        RegisterColumn((int) Columns.Zip, "nZip");
        RegisterColumn((int) Columns.MAPIProfil, "cMAPIProfil");
        RegisterColumn((int) Columns.MAPIPasswort, "cMAPIPasswort");
        RegisterColumn((int) Columns.MAPIDialog, "nMAPIDialog");
    }

    /// <summary>
    /// The values run from ID = 0 to MAPIDialog = 20, in the same order as the registration list.
    /// </summary>
    public enum Columns
    {
        ID,
        ServerPOP3,
        PortNrPOP3,
        BenutzerPOP3,
        PasswortPOP3,
        ServerSMTP,
        PortNrSMTP,
        Mail,
        POP3BSMTP,
        SMTPAuth,
        TLS,
        PDFMail,
        SigBefehl,
        PDFPfad,
        BCC,
        PDFDelete,
        MailSig,
        Zip,
        MAPIProfil,
        MAPIPasswort,
        MAPIDialog
    }
}
