/*
 * Reads request parameters (plain, Base64-encoded or TDES-encrypted, as chosen by "type"), selects
 * a stored procedure from the "Operation" value, and either writes the returned rows to the
 * response as delimited text or reports success of a write as a boolean. Page_Load calls
 * IndexPortfolio on the first request only. IndexPortfolio fills the instance fields from the
 * parsed collection, builds dtNew's columns from the column sequence for the operation, runs the
 * procedure, copies matching columns into dtNew and serializes it with ProcessDataTable.
 * MaskPassword only builds the text that goes to the log.
 */
using System;
using System.Text;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.SessionState;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Collections.Specialized;
using System.Net.NetworkInformation;

using FT.TradingBL;
using FT.GenericBL;

using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Security.Cryptography;

public class FrontEnd_IndexPortfolio : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    private int nLoginStatusCode = -1;
    private static string strProduct = string.Empty;
    private string DBIP = "";
    private string DBName = "";
    private string DBUID = "";
    private string DBPWD = "";

    private string MarketSegment = "";
    private string Token = "";
    private string LastUpdateTime = "";

    private string DBITypeOfDataP = "";
    private string DBDSNBit = "";
    private string Operation = "";
    private string ProfileName = "";
    private string DealerId = "";
    /// <summary>
    /// Defaults to "A" and becomes "D" for operations 2 and 3; it is passed to
    /// stp_AddOrDeleteIndexPortfolioMaster alongside Operation.
    /// </summary>
    private string nChar = "A";

    /// <summary>
    /// Default separators, replaced by the colsep and rowsep parameters when those are present.
    /// </summary>
    private string colsep = "|";
    private string rowsep = "\r\n";
    private string strRes = string.Empty;
    private int intResponse;
    private bool bSuccess;

    private DataTable dtNew = new DataTable();
    /// <summary>
    /// Names must match columns in the procedure's result, since values are copied by name; their
    /// order here is the column order of the output text.
    /// </summary>
    private string colSeqOperation0 = "pPortfolioName|nMarketSegmentId|nToken|nLastUpdateTime|nStatus";
    private string colSeqOperation5 = "pPortfolioName|nLastUpdateTime|nStatus";
    private string colSeqOperation4 = "Time1";

    /// <summary>
    /// Stays empty for operations other than 0, 4 and 5; operations 1, 2, 3 and 6 return before the
    /// column list is used.
    /// </summary>
    private string colSeq = "";

    DataSet dsRes = new DataSet();

    NameValueCollection nvQS = new NameValueCollection();

    #region Member properties
    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return (System.Web.Profile.DefaultProfile)this.Context.Profile;
        }
    }

    /// <summary>
    /// provides a strongly-typed reference to the current application class for the application that defines this page.
    /// </summary>
    protected ASP.global_asax ApplicationInstance
    {
        get
        {
            return (ASP.global_asax)this.Context.ApplicationInstance;
        }
    }
    #endregion
    protected void Page_Load(object sender, EventArgs e)
    {
        // Postbacks skip the work, so parameters are read and a procedure runs once per fresh GET.
        if (!this.Page.IsPostBack)
        {
            IndexPortfolio();
        }
    }
    public bool IndexPortfolio()
    {

        // When a "param" key is present, nothing is read or executed and the method returns true.
        if (Request.QueryString["param"] == null)
        {
            try
            {
                string type = Request.QueryString["type"];
                // Only types 1 and 2 with an "enct" value are decoded; every other request is
                // treated as plain query-string parameters.
                if (type == "1" || type == "2")
                {
                    if (Request.QueryString["enct"] != null)
                    {
                        string str = Request.QueryString["enct"];
                        if (type == "1")
                        {
                            string decoded = string.Empty;
                            byte[] b = null;
                            
                            // Invalid Base64 is swallowed, leaving b null and decoded empty, so
                            // nvQS becomes an empty collection and every field keeps its default.
                            try
                            {
                                b = Convert.FromBase64String(str);
                            }
                            catch
                            { }
                            if (b != null)
                            {
                                // ASCII decoding turns any byte above 127 into '?', so decoded
                                // parameters should be plain ASCII.
                                decoded = System.Text.Encoding.ASCII.GetString(b);
                            }

                            // The decoded text is parsed twice: once for a masked copy to log and
                            // once for the collection actually used.
                            FT.GenericBL.ErrorLog.WriteLog("IndexPortfolio.aspx", "3.IndexPortfolioParameter", MaskPassword(HttpUtility.ParseQueryString(decoded)));
                            nvQS = HttpUtility.ParseQueryString(decoded);
                        }
                        else if(type == "2")
                        {
                            // The decrypted text is itself a query string, parsed the same way as
                            // the type 1 payload.
                            nvQS = HttpUtility.ParseQueryString(CommonMethods.DecryptTDES(str, ConfigManager.WAVE_API_KEY));
                            FT.GenericBL.ErrorLog.WriteLog("IndexPortfolio.aspx", "2.IndexPortfolioParameter", MaskPassword(nvQS));
                        }
                    }
                    else
                    {
                        nvQS = Request.QueryString;
                        FT.GenericBL.ErrorLog.WriteLog("IndexPortfolio.aspx", "1.Backworrd Compatible", MaskPassword(nvQS));
                    }
                }
                else
                {
                    nvQS = Request.QueryString;
                    FT.GenericBL.ErrorLog.WriteLog("IndexPortfolio.aspx", "1.Backworrd Compatible", MaskPassword(nvQS));
                }

                // A missing key leaves the field at its initial empty string; present values are
                // trimmed.
                if (nvQS["DBIP"] != null)
                {
                    DBIP = nvQS["DBIP"].Trim();
                }

                if (nvQS["DBName"] != null)
                {
                    DBName = nvQS["DBName"].Trim();
                }

                if (nvQS["DBUID"] != null)
                {
                    DBUID = nvQS["DBUID"].Trim();
                }

                if (nvQS["DBPWD"] != null)
                {
                    DBPWD = nvQS["DBPWD"].Trim();
                }

                if (nvQS["MarketSegment"] != null)
                {
                    MarketSegment = nvQS["MarketSegment"].Trim();
                }

                if (nvQS["Token"] != null)
                {
                    Token = nvQS["Token"].Trim();
                }

                if (nvQS["LastUpdateTime"] != null)
                {
                    LastUpdateTime = nvQS["LastUpdateTime"].Trim();
                }
                
                if (nvQS["DBITypeOfDataP"] != null)
                {
                    DBITypeOfDataP = nvQS["DBITypeOfDataP"].Trim();
                }

                if (nvQS["Operation"] != null)
                {
                    Operation = nvQS["Operation"].Trim();
                }
                
                if (nvQS["ProfileName"] != null)
                {
                    ProfileName = nvQS["ProfileName"].Trim();
                }
                if (nvQS["DealerId"] != null)
                {
                    DealerId = nvQS["DealerId"].Trim();
                }

                if (nvQS["DBDSNBit"] != null)
                {
                    DBDSNBit = nvQS["DBDSNBit"].Trim();
                }

                // Separators are taken untrimmed so that whitespace separators such as a tab
                // survive.
                if (nvQS["colsep"] != null)
                {
                    colsep = nvQS["colsep"];
                }
                if (nvQS["rowsep"] != null)
                {
                    rowsep = nvQS["rowsep"];
                }
                
                if (Operation == "2" || Operation == "3")
                {
                    nChar = "D";
                }

                // Example: Operation "5" selects colSeqOperation5, giving dtNew the three columns
                // pPortfolioName, nLastUpdateTime and nStatus.
                colSeq = Operation == "0" ? colSeqOperation0 : Operation == "4" ? colSeqOperation4 : Operation == "5" ? colSeqOperation5 : colSeq;
                string[] arrSplitColSeq = colSeq.Trim().Split('|');
                if (arrSplitColSeq.Length > 0)
                {
                    for (int index = 0; index < arrSplitColSeq.Length; index++)
                    {
                        dtNew.Columns.Add(arrSplitColSeq[index].Trim());
                    }
                }

                // The database connection comes from this configured connection string.
                string strConnectionString = FT.GenericBL.GenericConfigManager.ODIN_CONN_STRING;

                Database dbDB = DatabaseFactory.CreateDatabase(strConnectionString, true);
                // With no ProfileName, Operation 0 loads details for all portfolios filtered by
                // LastUpdateTime; with one, only that profile's details.
                if (Operation == "0" && ProfileName == "")
                {
                    dsRes = dbDB.ExecuteDataSet("stp_LoadIndexPortfolioDetails_VAPT", LastUpdateTime);
                }
                else if (Operation == "0" && ProfileName != "")
                {
                    dsRes = dbDB.ExecuteDataSet("stp_GetIndexPortfolioDetails_VAPT", LastUpdateTime, ProfileName);
                }
                else if (Operation == "1" || Operation == "2" || Operation == "3")
                {
                    // ExecuteNonQuery returns the affected row count; only 0 counts as failure, so
                    // any other value, including -1 when the procedure suppresses row counts,
                    // yields true.
                    intResponse = dbDB.ExecuteNonQuery("stp_AddOrDeleteIndexPortfolioMaster", Operation, ProfileName, LastUpdateTime, nChar, MarketSegment, Token, DealerId);
                    if (intResponse == 0)
                    {
                        bSuccess = false;
                    }
                    else
                    {
                        bSuccess = true;
                    }
                    // Write operations return here without writing anything to the response.
                    return bSuccess;
                }
                else if (Operation == "4")
                {
                    dsRes = dbDB.ExecuteDataSet("stp_LoadIndexPortfolioMaster");
                }
                else if (Operation == "5" && ProfileName == "")
                {
                    dsRes = dbDB.ExecuteDataSet("stp_LoadAllIndexPortfolioMaster");
                }
                else if (Operation == "5" && ProfileName != "")
                {
                    dsRes = dbDB.ExecuteDataSet("stp_GetIndexPortfolioMaster_VAPT", ProfileName);
                }

                else if (Operation == "6")
                {
                    // Operation 6 updates a portfolio's status using LastUpdateTime and
                    // ProfileName, with the same 0-means-failure rule.
                    intResponse = dbDB.ExecuteNonQuery("stp_UpdateIndexPortfolioMasterStatus", LastUpdateTime, ProfileName);
                    if (intResponse == 0)
                    {
                        bSuccess = false;
                    }
                    else
                    {
                        bSuccess = true;
                    }
                    return bSuccess;
                }
                
                // An Operation outside 0 to 6 leaves dsRes as the empty DataSet created with the
                // page, so Tables[0] throws and the catch returns false.
                if (dsRes != null && dsRes.Tables[0].Rows.Count > 0)
                {
                    // Rows are added to dtNew in the same order as the source, so index i
                    // addresses matching rows; a column name absent from the result throws and
                    // ends in the catch.
                    for (int i = 0; i < dsRes.Tables[0].Rows.Count; i++)
                    {
                        DataRow dr = dtNew.NewRow();
                        dtNew.Rows.Add(dr);
                        for (int index = 0; index < arrSplitColSeq.Length; index++)
                        {
                            dtNew.Rows[i][arrSplitColSeq[index].Trim()] = dsRes.Tables[0].Rows[i][arrSplitColSeq[index].Trim()];
                        }
                    }

                    strRes = ProcessDataTable(dtNew, colsep, rowsep);
                    Page.Response.Write(strRes);
                    return true;
                }
                else
                {
                    // With no rows, nothing is written to the response and the method falls
                    // through to return true.
                    strRes = "No record found";
                }

            }
            catch (Exception ex)
            {
                // Any exception in parsing, decryption or database work is logged in full and
                // reported as false.
                FT.LogWriter.WriteLog("IndexPortfolio.aspx", "Page_Load", ex.ToString(), "FE");
                return false;
            }
        }

        return true;
    }

    private static string MaskPassword(NameValueCollection values)
    {
        // A collection from ParseQueryString is used because its ToString yields URL-encoded
        // name=value pairs, whereas a plain NameValueCollection would print its type name.
        NameValueCollection copy = HttpUtility.ParseQueryString(string.Empty);
        if (values != null)
        {
            // Copying leaves the caller's collection untouched, which matters when it is
            // Request.QueryString.
            copy.Add(values);
        }
        // Only DBPWD is masked; every other parameter appears in the log as given.
        if (copy["DBPWD"] != null)
        {
            copy["DBPWD"] = "****";
        }
        return copy.ToString();
    }

    /// <summary>
    /// Each value is followed by colsep, so every row ends with a trailing separator, and rows are
    /// joined by rowsep. Example: rows ("P1","1") and ("P2","0") with "|" and "\r\n" give
    /// "P1|1|\r\nP2|0|".
    /// </summary>
    public static string ProcessDataTable(DataTable dt, string colsep, string rowsep)
    {
        string result = string.Empty;
        try
        {
            Int32 iColCount = dt.Columns.Count;
            StringBuilder sb = new StringBuilder();

            for (int iRowCount = 0; iRowCount < dt.Rows.Count; iRowCount++)
            {
                // The separator goes before every row except the first, checked by whether
                // anything has been written yet.
                if (sb.Length != 0) { sb.Append(rowsep); }

                for (int i = 0; i < iColCount; i++)
                {
                    // DBNull values become empty strings through ToString.
                    sb.Append(dt.Rows[iRowCount][i].ToString()).Append(colsep);
                }
            }
            result = sb.ToString();
        }
        catch (Exception)
        {
        }
        
        // Any exception during building is swallowed and an empty string is returned.
        return result;
    }
}
