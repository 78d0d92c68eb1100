using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Oracle.DataAccess.Client;
using Xunit;

// The tests share the stand-in database and the outbox.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RPTMailer.Tests
{
    /// <summary>
    /// Rows for Form1's query, written through operation, and the mails that the mail stand-in writes.
    /// </summary>
    static class Data
    {
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        public static readonly string Outbox = Path.Combine(Root, "stubs", "MailService", "outbox");
        public static readonly string Exe = Path.Combine(Root, "src", "RPTMailer", "bin", "Debug", "net48", "RPTMailer.exe");

        /// <summary>
        /// Mono's settings provider reads the entry assembly's .config, and a test host has none: hand
        /// Settings the values of the test's own .config, which is the program's App.config.
        /// </summary>
        static Data()
        {
            ApplicationSettingsBase settings = (ApplicationSettingsBase)typeof(Form1).Assembly.GetType("RPTMailer.Properties.Settings").GetProperty("Default").GetValue(null);
            foreach (SettingElement setting in ((ClientSettingsSection)ConfigurationManager.GetSection("applicationSettings/RPTMailer.Properties.Settings")).Settings)
                settings[setting.Name] = setting.Value.ValueXml.InnerText;
        }

        public static OracleParameter P(string name, object value)
        {
            return new OracleParameter(name, value is int ? OracleDbType.Int32 : OracleDbType.Varchar2) { Value = value };
        }

        /// <summary>
        /// Empties the tables of Form1's query and adds company 1, the division names and one nature.
        /// </summary>
        public static void Reset()
        {
            operation opr = new operation();
            foreach (string table in new[] { "QUARAVIO_GROUP_COMPANY_TLOG", "CM_COMPANY_TLOG", "RPT_TRANS_TYPE_NATURE_CAT_TLOG", "TLOG_RPT_CONTROL", "QUARAVIO_GROUP_COMPANY_DOC_TLOG", "CM_DIVISION_TLOG", "CT_SRM", "CT_CCMF" })
                opr.sqdelete("DELETE FROM " + table);
            opr.sqinsert("INSERT INTO CM_COMPANY_TLOG VALUES ('1', 'Evdaria Ltd')");
            opr.sqinsert("INSERT INTO CM_DIVISION_TLOG VALUES ('1', 'Freight'), ('4', 'SCS'), ('5', 'Seaways'), ('6', 'ColdChain'), ('9', 'Corporate Office')");
            opr.sqinsert("INSERT INTO TLOG_RPT_CONTROL VALUES (1, 2, 'Purchase', 'Goods')");
            opr.closecon();
        }

        /// <summary>
        /// An active party of company 1 with a VALID mapping for div, listed in CT_SRM; with
        /// validDays, a document from 2025-04-01 that ends that many days from today.
        /// </summary>
        public static void Party(string pan, string div, string relation, int? validDays)
        {
            operation opr = new operation();
            opr.QueryParamExec("INSERT INTO QUARAVIO_GROUP_COMPANY_TLOG VALUES ('1', :pan, :name, :relation, 'ACTIVE')", new[] { P("pan", pan), P("name", pan + " Co"), P("relation", relation) });
            opr.QueryParamExec("INSERT INTO RPT_TRANS_TYPE_NATURE_CAT_TLOG VALUES ('1', :pan, :div, 1, 2, 'VALID')", new[] { P("pan", pan), P("div", div) });
            opr.QueryParamExec("INSERT INTO CT_SRM VALUES (:pan, :div)", new[] { P("pan", pan), P("div", div) });
            if (validDays != null)
                opr.QueryParamExec("INSERT INTO QUARAVIO_GROUP_COMPANY_DOC_TLOG VALUES (1, '1', :pan, :div, 1, 2, 'PURCHASE', 'doc.pdf', DATE '2025-04-01', TRUNC(SYSDATE) + :days, TRUNC(SYSDATE))",
                    new[] { P("pan", pan), P("div", div), P("days", validDays.Value) });
            opr.closecon();
        }

        /// <summary>
        /// The texts of the mails that the action leaves in the outbox.
        /// </summary>
        public static string[] NewMails(Action action)
        {
            string[] before = Directory.GetFiles(Outbox);
            action();
            return Directory.GetFiles(Outbox).Except(before).OrderBy(f => f).Select(File.ReadAllText).ToArray();
        }
    }
}
