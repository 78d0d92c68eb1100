using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RPTMailer.Tests
{
    public class Form1Tests
    {
        /// <summary>
        /// Ends the subject of each findings mail, so assertions strip it or append it.
        /// </summary>
        const string Suffix = " | Valid Document Not Present";

        [Fact]
        public void UnattendedRun_MailsEachDivisionWithFindingsAndEnds()
        {
            Data.Reset();
            // Divisions 9, 1 and 5 each get one party without a valid document: either none at
            // all, or one that ended yesterday (validDays -1). The run should mail exactly these
            // three divisions.
            Data.Party("AAAAA0009A", "9", "SUBSIDIARY", null);
            Data.Party("AAAAA0001A", "1", "SUBSIDIARY", null);
            Data.Party("AAAAA0005A", "5", "SUBSIDIARY", -1);
            string log = Path.Combine(Path.GetDirectoryName(Data.Exe), "log.txt");
            // The existing log lines are counted first, so that the check below measures only what
            // this run appends.
            int lines = File.Exists(log) ? File.ReadAllLines(log).Length : 0;
            bool ended = false;

            string[] mails = Data.NewMails(() =>
            {
                // The program runs as its own process under mono. WaitForExit gives false if it is
                // still running after 60 seconds, which fails the first assertion.
                ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Data.Exe + "\"") { UseShellExecute = false };
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (Process run = Process.Start(start))
                    ended = run.WaitForExit(60000);
            });

            Assert.True(ended);
            Assert.Equal(new[] { "Corporate Office", "Freight", "Seaways" }, mails.Select(m => m.Split('\n')[4].Replace("Subject: RPT Master Intemation : EVDARIA ", "").Replace(Suffix, "")).OrderBy(s => s));
            Assert.Equal(lines + 4, File.ReadAllLines(log).Length);
        }

        [Fact]
        public void SendDocMail_MailsOnlyMissingAndExpiredDocuments()
        {
            Data.Reset();
            // 0001 has no document, 0002's ended yesterday, 0003's runs 30 more days, and 0004 has
            // the KMP relation. Only the first two should be listed.
            Data.Party("AAAAA0001A", "9", "SUBSIDIARY", null);
            Data.Party("AAAAA0002A", "9", "SUBSIDIARY", -1);
            Data.Party("AAAAA0003A", "9", "SUBSIDIARY", 30);
            Data.Party("AAAAA0004A", "9", "KMP", null);

            string[] mails = Data.NewMails(() => new Form1().SendDocMail("1", "9"));

            string mail = Assert.Single(mails);
            Assert.StartsWith("From: donotreply@company.example\nTo: corporate.contact@company.example\n"
                + "Cc: reviewer1@company.example;reviewer2@company.example;company.secretary@company.example;reviewer3@company.example\n"
                + "Bcc: developer1@company.example;developer2@company.example;developer3@company.example\n"
                + "Subject: RPT Master Intemation : EVDARIA Corporate Office" + Suffix + "\n\n", mail);
            // Splitting on "<tr>" gives one chunk per table row, so each party's cells can be
            // checked on their own.
            string[] rows = mail.Split(new[] { "<tr>" }, StringSplitOptions.None);
            Assert.Contains("<td>DOCUMENT NOT AVAILABLE</td>", rows.Single(r => r.Contains("AAAAA0001A")));
            Assert.Contains("<td>DOCUMENT EXPIRED</td>", rows.Single(r => r.Contains("AAAAA0002A")));
            // This is the start date that Data.Party gives every document.
            Assert.Contains("<td> 01-APR-2025 </td>", rows.Single(r => r.Contains("AAAAA0002A")));
            Assert.DoesNotContain("AAAAA0003A", mail);
            Assert.DoesNotContain("AAAAA0004A", mail);
            // No party is mapped to division 4 here, so no mail is written.
            Assert.Empty(Data.NewMails(() => new Form1().SendDocMail("1", "4")));
        }

        [Fact]
        public void SendDocMail_DivisionSixAndUnknownDivision()
        {
            Data.Reset();
            Data.Party("AAAAA0006A", "6", "SUBSIDIARY", null);
            // Reset names divisions 1, 4, 5, 6 and 9 only, so division 7 has no name. It is still
            // mailed, with an empty To and a subject of just Suffix.
            Data.Party("AAAAA0007A", "7", "SUBSIDIARY", null);

            string six = Assert.Single(Data.NewMails(() => new Form1().SendDocMail("1", "6")));
            string unknown = Assert.Single(Data.NewMails(() => new Form1().SendDocMail("1", "7")));

            Assert.Contains("To: coldchain.contact@company.example\n", six);
            Assert.Contains("Subject: RPT Master Intemation : EVDARIA ColdChain" + Suffix + "\n", six);
            Assert.Contains("To: \n", unknown);
            Assert.Contains("Subject: " + Suffix + "\n", unknown);
        }

        [Fact]
        public void SendDocMail_LogsAndMailsTheErrorWhenTheQueryFails()
        {
            Data.Reset();
            operation opr = new operation();
            // Renaming CT_SRM makes Form1's query fail. The finally block renames it back even if
            // the run throws, so later tests find the table.
            opr.sqedit("ALTER TABLE CT_SRM RENAME TO CT_SRM_OFF");
            string[] mails;
            try
            {
                mails = Data.NewMails(() => new Form1().SendDocMail("1", "9"));
            }
            finally
            {
                opr.sqedit("ALTER TABLE CT_SRM_OFF RENAME TO CT_SRM");
                opr.closecon();
            }

            string mail = Assert.Single(mails);
            string message = mail.Substring(mail.IndexOf("\n\n") + 2);
            // PostgreSQL folds unquoted names to lower case, so its error text names ct_srm.
            Assert.Contains("ct_srm", message);
            Assert.StartsWith("From: donotreply@company.example\nTo: developer1@company.example\nCc: \nBcc: \nSubject: ERROR - RPT Data Intimation\n\n", mail);
            // The last log line ends with "|" and the mailed message; the log sits in the test
            // host's startup folder.
            Assert.EndsWith("|" + message, File.ReadAllLines(Path.Combine(Application.StartupPath, "log.txt")).Last());
        }
    }
}
