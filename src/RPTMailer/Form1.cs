/*
 * Each time the form loads, it sends one report mail per division code for company "1". Each
 * SendDocMail call picks recipients and a subject from the division code, then uses operation to
 * query Oracle for related-party mappings that have no current valid document. It renders the rows
 * as an HTML table and mails it through the MailServicesGroup web service proxy, but only when at
 * least one row came back. A failure is appended to log.txt next to the executable and mailed to a
 * single fixed recipient. Each call builds its own proxy and operation, so the calls share only
 * the log file.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Oracle.DataAccess.Client;

namespace RPTMailer
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The Designer hooks this handler to Load, so the runs start as soon as Application.Run
        /// shows the form; the order of these calls is the order the mails go out.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            SendDocMail("1", "9");
            SendDocMail("1", "1");
            SendDocMail("1", "5");
            SendDocMail("1", "4");
        }

        /// <summary>
        /// Builds and sends one report for a company code and division code, both passed as strings
        /// straight into the query parameters. A division code other than 1, 4, 5, 9 or 6 leaves
        /// ToList empty, and the subject ends up as only the suffix added below.
        /// </summary>
        public void SendDocMail(string company, string div)
        {
            // Created before the try block so the catch block can use the same proxy to send the
            // error mail.
            RPTMailer.MailServicesGroup.Mail_WebServices obj = new RPTMailer.MailServicesGroup.Mail_WebServices();
            try
            {

                operation opr = new operation();

                // Stays "NO" until the loop appends a row, and this flag alone decides whether the
                // report mail is sent.
                string documentStatus = "NO";
                string ToList = "";
                string CCList = "";
                string BCCList = "";
                string SubjectLine = "";
                string BodyContent = "";

                // The division code selects both the To address and the subject label. For
                // example, "5" gives the Seaways recipient and a subject ending in "EVDARIA
                // Seaways".
                if (div == "1")
                {
                    ToList = "freight.contact@company.example";
                    SubjectLine = "RPT Master Intemation : EVDARIA Freight";
                }
                else if (div == "4")
                {
                    ToList = "scs.contact@company.example";
                    SubjectLine = "RPT Master Intemation : EVDARIA SCS";
                }
                else if (div == "5")
                {
                    ToList = "seaways.contact@company.example";
                    SubjectLine = "RPT Master Intemation : EVDARIA Seaways";
                }
                else if (div == "9")
                {
                    ToList = "corporate.contact@company.example";
                    SubjectLine = "RPT Master Intemation : EVDARIA Corporate Office";
                }
                else if (div == "6")
                {
                    ToList = "coldchain.contact@company.example";
                    SubjectLine = "RPT Master Intemation : EVDARIA ColdChain";
                }

                // CC and BCC lists do not depend on the division, so every division's mail goes to
                // the same reviewers and developers. Entries are separated by semicolons.
                CCList = "reviewer1@company.example;reviewer2@company.example;company.secretary@company.example;reviewer3@company.example";
                BCCList = "developer1@company.example;developer2@company.example;developer3@company.example";

                // Appends a timestamp line to log.txt in the executable's folder before any query
                // runs; the true argument opens the file in append mode, so each run adds a line
                // instead of replacing the file.
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(Application.StartupPath + "\\log.txt", true))
                {
                    writer.WriteLine(DateTime.Now.ToString());
                    writer.Flush();
                    writer.Close();
                    writer.Dispose();
                }

                // The suffix is added before the query, so every sent mail carries it; nothing is
                // sent when no rows come back.
                SubjectLine = SubjectLine + " | Valid Document Not Present";

                // C is outer-joined with (+), so a valid mapping in B with no document row still
                // appears with null C columns (the C.RP_PAN_NO IS NULL branch); otherwise a row is
                // kept only if its document starts on or after the fixed year start and no row for
                // the same PAN, company, division, nature and head is valid through today, with NVL
                // treating a missing end date as expired; only PANs found in CT_SRM or CT_CCMF for
                // the division are reported, and the listed relation types are excluded.
                string str = @"SELECT 
                                    Q.RP_FOR_COMPANY,Q.COMPANY_NAME,Q.DOC_FOR_DIV,Q.DIVISION_NAME,Q.RP_PAN_NO,Q.RP_COMPANY_NAME,Q.RP_RELATION,
                                    Q.RP_TRANS_TYPE,Q.RP_STATUS,Q.ENTRY_DATE,Q.RP_TRANS_DOC_PATH,Q.RPT_NATURE_ID,Q.RPT_HEAD_ID,Q.RPT_NATURE, Q.RPT_HEAD,Q.UNIQUE_ID,
                                    TO_CHAR(Q.RP_TRANS_DOC_VALID_FROM,'DD-MON-RRRR') AS RP_TRANS_DOC_VALID_FROM,
                                    TO_CHAR(Q.RP_TRANS_DOC_VALID_TO,'DD-MON-RRRR')   AS RP_TRANS_DOC_VALID_TO,--Q.RPT_NATURE, Q.RPT_HEAD, Q.IS_DOCUMENT_REQUIRED,
                                    CASE
                                        WHEN Q.RP_TRANS_DOC_PATH IS NULL THEN 'DOCUMENT NOT AVAILABLE'
                                        WHEN TRUNC(Q.RP_TRANS_DOC_VALID_TO) < TRUNC(SYSDATE) THEN 'DOCUMENT EXPIRED'
                                    END AS DOC_STATUS
                                FROM (
                                    SELECT
                                        A.RP_FOR_COMPANY,E.COMPANY_NAME,NVL(B.DIV_CODE,'99999') AS DOC_FOR_DIV,D.DIVISION_NAME,A.RP_PAN_NO,A.RP_COMPANY_NAME,
                                        A.RP_RELATION,C.RP_TRANS_TYPE,A.RP_STATUS,C.ENTRY_DATE,C.RP_TRANS_DOC_PATH,B.RPT_NATURE_ID,B.RPT_CATEGORY_ID AS RPT_HEAD_ID,
                                        F.RPT_NATURE,F.RPT_HEAD,
                                        C.UNIQUE_ID,MAX(C.RP_TRANS_DOC_VALID_FROM) AS RP_TRANS_DOC_VALID_FROM,MAX(C.RP_TRANS_DOC_VALID_TO)   AS RP_TRANS_DOC_VALID_TO
                                       -- ,F.RPT_NATURE,F.RPT_HEAD,F.IS_DOCUMENT_REQUIRED
                                    FROM
                                        QUARAVIO_GROUP_COMPANY_TLOG A,CM_COMPANY_TLOG E,RPT_TRANS_TYPE_NATURE_CAT_TLOG B,TLOG_RPT_CONTROL F,
                                        QUARAVIO_GROUP_COMPANY_DOC_TLOG C,CM_DIVISION_TLOG D
                                    WHERE
                                        A.RP_FOR_COMPANY = E.COMPANY_CODE
                                        AND A.RP_PAN_NO = B.RPT_PAN_NO
                                        AND A.RP_FOR_COMPANY = B.RPT_FOR_COMPANY
                                        AND B.STATUS = 'VALID'
                                        
                                        
                                        AND B.RPT_NATURE_ID = F.RPT_NATURE_ID
                                        AND B.RPT_CATEGORY_ID = F.RPT_HEAD_ID
                                        
                                        AND B.DIV_CODE = D.DIVISION_CODE(+)
                                
                                        AND C.RP_PAN_NO(+) = B.RPT_PAN_NO
                                        AND C.RP_FOR_COMPANY(+) = B.RPT_FOR_COMPANY
                                        AND C.RPT_NATURE_ID(+) = B.RPT_NATURE_ID
                                        AND C.RPT_HEAD_ID(+) = B.RPT_CATEGORY_ID
                                        AND C.DOC_FOR_DIV(+) = B.DIV_CODE
                                
                                        AND A.RP_FOR_COMPANY = :company
                                        AND B.DIV_CODE=:div
                                        --AND B.RPT_PAN_NO='AAAAA0000A'
                                        AND A.RP_STATUS = 'ACTIVE'
                                        AND A.RP_RELATION NOT IN
                                            ('KMP_CS','INDEPENDENT_DIRECTOR','KMP_CFO','KMP','PROMOTER','NON_EXECUTIVE_DIRECTOR')
                                
                                        -- expired document
                                        AND (
                                              ( C.RP_TRANS_DOC_PATH IS NOT NULL
                                              AND TO_CHAR(TO_DATE(C.RP_TRANS_DOC_VALID_FROM),'RRRRMMDD')>='20250401'
                                                --AND NVL(C.RP_TRANS_DOC_VALID_TO, DATE '2010-04-01') < TRUNC(SYSDATE)
                                                AND NOT EXISTS (
                                                    SELECT 1
                                                    FROM QUARAVIO_GROUP_COMPANY_DOC_TLOG X
                                                    WHERE X.RP_PAN_NO = C.RP_PAN_NO
                                                      AND X.RP_FOR_COMPANY = C.RP_FOR_COMPANY
                                                      AND X.DOC_FOR_DIV = C.DOC_FOR_DIV
                                                      AND X.RPT_NATURE_ID = C.RPT_NATURE_ID
                                                      AND X.RPT_HEAD_ID = C.RPT_HEAD_ID
                                                      AND NVL(X.RP_TRANS_DOC_VALID_TO, DATE '2010-04-01') >= TRUNC(SYSDATE)
                                                )
                                              )
                                              --document NOT AVAILABLE
                                              OR C.RP_PAN_NO IS NULL
                                            )
                                
                                        AND ( EXISTS (SELECT 1 FROM CT_SRM S WHERE S.PAN_NO = A.RP_PAN_NO AND S.DIV_CODE = B.DIV_CODE)
                                           OR EXISTS (SELECT 1 FROM CT_CCMF C2 WHERE C2.PAN_NO = A.RP_PAN_NO AND C2.DIV_CODE = B.DIV_CODE)
                                            )
                                    GROUP BY
                                        A.RP_FOR_COMPANY, E.COMPANY_NAME,NVL(B.DIV_CODE,'99999'),D.DIVISION_NAME,A.RP_PAN_NO,A.RP_COMPANY_NAME,
                                        A.RP_RELATION,C.RP_TRANS_TYPE,A.RP_STATUS,C.ENTRY_DATE,C.RP_TRANS_DOC_PATH,B.RPT_NATURE_ID,B.RPT_CATEGORY_ID,
                                        F.RPT_NATURE,F.RPT_HEAD,C.UNIQUE_ID
                                ) Q
                                ORDER BY Q.DIVISION_NAME";

                DataSet ds = new DataSet();
                // DaDsSet returns an adapter on operation's default connection without opening it.
                // Fill opens a closed connection and closes it again afterward, so this method
                // never calls open_con or closecon.
                OracleDataAdapter da = opr.DaDsSet(str);
                // ODP.NET binds parameters by position unless BindByName is set. The adds must
                // therefore stay in the order :company then :div, which is the order they appear
                // in the SQL.
                da.SelectCommand.Parameters.Add("company", OracleDbType.Varchar2).Value = company;
                da.SelectCommand.Parameters.Add("div", OracleDbType.Varchar2).Value = div;
                // The DataSet is new, so the "DEV" table filled here is Tables[0], which the code
                // below reads.
                da.Fill(ds, "DEV");

                // The body is HTML. It opens a div here that is closed by the footer appended
                // after the loop.
                BodyContent = @"<div style='padding:5px;font-face:calibri;'>Dear Sir / Madam , 
                <br> we have found that following RPT is not having any Valid document for current financial year 
                <br>please upload the valid document to avoid further escalation ! ";

                // The header has ten columns, and each row below must supply its cells in this
                // same order.
                BodyContent = BodyContent + @"<table style='padding:5px;font-size:10px;font-face:calibri;' border='1' cellpadding='5' cellspacing='0'>
            <tr><th>RPT For Company</th><th>Transaction Division</th><th>RPT Company</th><th>RPT PAN</th><th>RPT Nature</th><th>RPT Category</th>
            <th>Valid From </th><th>Valid Till</th><th>RP Status</th><th>Document Status</th></tr>";

                // With zero rows, the header and footer are still built, but documentStatus stays
                // "NO" and no mail is sent.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        // Row values are concatenated as they arrive. A database null becomes
                        // DBNull, whose ToString is empty, so a row where neither CASE branch
                        // matched shows a blank Document Status. The Valid From and Valid Till
                        // cells are already strings formatted DD-MON-RRRR by the query.
                        BodyContent = BodyContent + @"<tr>
                        
                        <td>" + ds.Tables[0].Rows[i]["COMPANY_NAME"].ToString() + @"</td>
                        <td> " + ds.Tables[0].Rows[i]["DIVISION_NAME"].ToString() + @" </td>
                        <td> " + ds.Tables[0].Rows[i]["RP_COMPANY_NAME"].ToString() + @" </td>
                        <td> " + ds.Tables[0].Rows[i]["RP_PAN_NO"].ToString() + @" </td>
                        <td> " + ds.Tables[0].Rows[i]["RPT_NATURE"].ToString() + @" </td>
                        <td> " + ds.Tables[0].Rows[i]["RPT_HEAD"].ToString() + @" </td>
                        <td> " + ds.Tables[0].Rows[i]["RP_TRANS_DOC_VALID_FROM"].ToString() + @" </td>
                        <td> " + ds.Tables[0].Rows[i]["RP_TRANS_DOC_VALID_TO"].ToString() + @" </td>
                        <td> " + ds.Tables[0].Rows[i]["RP_STATUS"].ToString() + @" </td>
                        <td>" + ds.Tables[0].Rows[i]["DOC_STATUS"].ToString() + @"</td>
                        
                    </tr>";
                        // Set on every iteration, but a single row is enough to trigger the send.
                        documentStatus = "YES";
                    }
                }
                // The footer closes the table and the outer div whether or not any rows were
                // added.
                BodyContent = BodyContent + @"</table><br/><br/><br/> This is an auto Generated mail and need not reply !</div>";
                if (documentStatus == "YES")
                {
                    // The sender address is fixed and the division's To, CC and BCC lists are used
                    // together in one call.
                    obj.MailSend("donotreply@company.example", ToList, CCList, BCCList, SubjectLine, BodyContent);
                }

                ds.Clear();
                // Closes the form and asks the application to exit once this division's report is
                // handled.
                this.Close();
                Application.Exit();
            }
            catch (Exception ex)
            {
                // Appends the timestamp and the exception message, separated by "|", to the same
                // log.txt.
                using (System.IO.StreamWriter writer =
               new System.IO.StreamWriter(Application.StartupPath + "\\log.txt", true))
                {
                    writer.WriteLine(DateTime.Now.ToString() + "|" + ex.Message);
                    writer.Flush();
                    writer.Close();
                    writer.Dispose();
                }
                // Sends only the exception message as the body to one recipient, with empty CC and
                // BCC, so the error mail does not depend on the division settings.
                obj.MailSend("donotreply@company.example", "developer1@company.example", "", "", "ERROR - RPT Data Intimation", ex.Message);
                this.Close();
                Application.Exit();
            }


        }
    }
}
