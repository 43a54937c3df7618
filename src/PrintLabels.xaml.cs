/*
 * A window lists label templates and turns a set of tracking numbers into a label document. On
 * creation, GetPrintTypes loads the templates from printTypeUri into the labelSize selector.
 * Build_Click builds a signed sGetLabel request through GetJsonStr and posts it to printLabelUri.
 * A PDF reply can be saved and opened, and the window then closes. Any other reply shows the
 * service's ReturnValue and cMess. Both methods catch every exception and show its message instead
 * of throwing.
 */
using JSON.GTA.ControlLibrary;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;

namespace JSON.GTA.Logistics.SelreLix
{
    /// <summary>
    /// PrintLabels.xaml 的交互逻辑
    /// </summary>
    public partial class PrintLabels : BaseWindow
    {

        /// <summary>
        /// Holds the tracking numbers given to the constructor, which are sent in the same order in
        /// the aNo array.
        /// </summary>
        private string[] TrcArray;
        /// <summary>
        /// A null array leaves TrcArray unset; GetJsonStr then throws inside Build_Click's try.
        /// </summary>
        public PrintLabels(string[] strArray)
        {
            InitializeComponent();
            if (null != strArray)
            {
                TrcArray = strArray;
            }
            this.labelSize.ItemsSource = GetPrintTypes();
        }


        /// <summary>
        /// 获取物流单标面单模板
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetPrintTypes()
        {
            // Maps each template's iID to its cName, and the selector binds to these pairs.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            Random ra = new Random();
            // The Random double formatted into the URL makes it differ on every call, so no
            // earlier response for the same URL can be reused.
            string uri = string.Format(Helper.printTypeUri, Helper.DomainName, ra.NextDouble());
            string doappstr = null;
            try
            {
                using (var stream = new System.IO.StreamReader(WebRequest.Create(uri).GetResponse().GetResponseStream(), Encoding.UTF8))
                {
                    doappstr = stream.ReadToEnd();
                    JObject jobject = JObject.Parse(doappstr);
                    // Only ReturnValue "1" fills the dictionary. Any other reply is shown raw, and
                    // an empty dictionary is returned. A repeated iID makes dict.Add throw; the
                    // catch shows that error and the method returns the entries added before it.
                    if (jobject["ReturnValue"].Value<string>() == "1")
                    {
                        foreach (var item in jobject["RecList"].Value<JArray>())
                        {
                            dict.Add(item["iID"].Value<string>(), item["cName"].Value<string>());
                        }
                    }
                    else
                    {
                        MessageBoxHelper.ShowMessage(doappstr);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowMessage(ex.Message);
            }
            return dict;
        }


        /// <summary>
        /// 获取Json登陆字符串
        /// </summary>
        /// <returns></returns>
        private string GetJsonStr(long timestamp, string[] account)
        {
            // The request is signed the same way as the tracking query in MainLogistics: MD5 over
            // the account Id, timestamp and key joined with no separator, with the Id written
            // unquoted.
            string MD5 = Helper.GenMD5(account[0] + timestamp + account[1], Encoding.UTF8);
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("{\"RequestName\":\"sGetLabel\",");
            strBuilder.Append("\"icID\":" + account[0] + ",");
            strBuilder.Append("\"TimeStamp\":" + timestamp + ",");
            strBuilder.Append("\"MD5\":\"" + MD5 + "\",");
            strBuilder.Append("\"iTable\":" + "1" + ",");
            strBuilder.Append("\"iNoType\":" + "1" + ",");
            string cModelName = HttpUtility.UrlEncodeUnicode(((KeyValuePair<string, string>)labelSize.SelectedItem).Value).Replace("%", @"\");
            strBuilder.Append("\"cModelName\":\"" + cModelName + "\",");
            strBuilder.Append("\"aNo\":[");

            foreach (var item in TrcArray)
            {
                strBuilder.Append("\"" + item + "\",");
            }
            // Drops the trailing comma after the last tracking number; an empty array has none.
            if (TrcArray.Length > 0)
            {
                strBuilder.Remove(strBuilder.Length - 1, 1);
            }

            strBuilder.Append("]");
            strBuilder.Append("}");
            return strBuilder.ToString();
        }

        /// <summary>
        /// 提交到物流系统中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Build_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Inside the try, so that no account, no label size or no numbers is reported.
                string[] account = Helper.GetClientAccount();
                long timestamp = Helper.ToTimestamp();
                string jsonstr = GetJsonStr(timestamp, account);
                using (WebClient wc = new WebClient())
                {
                    // The body is posted with the form content type, although it holds JSON text.
                    wc.Headers.Add("Content-Type", "application/x-www-form-urlencoded;charset=utf-8");
                    var str = wc.UploadData(string.Format(Helper.printLabelUri, Helper.DomainName), "POST", System.Text.Encoding.UTF8.GetBytes(jsonstr));
                    // The reply's Content-Type chooses the branch. Only an exact application/pdf
                    // makes the body the label file; any other value, even one with a charset
                    // suffix, is parsed as JSON. A missing header makes GetValues return null, and
                    // the resulting exception is shown by the catch.
                    if (wc.ResponseHeaders.GetValues("Content-Type")[0] == "application/pdf")
                    {
                        SaveFileDialog saveFileDlg = new SaveFileDialog();
                        saveFileDlg.DefaultExt = "*.pdf";
                        saveFileDlg.Filter = "txt files(*.pdf)|*.pdf";
                        saveFileDlg.RestoreDirectory = true;
                        // The default file name is the local time to the second, on a 24-hour clock.
                        saveFileDlg.FileName = DateTime.Now.ToString("yyyyMMddHHmmss");
                        // Cancelling the save dialog skips writing the file, but the window still
                        // closes afterwards.
                        if (saveFileDlg.ShowDialog() == true)
                        {
                            // FileMode.Create replaces an existing file of the same name, and the
                            // file is closed before Helper.Open receives its path.
                            using (var fs = new System.IO.FileStream(saveFileDlg.FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                            {
                                fs.Write(str, 0, str.Length);
                            }
                            Helper.Open(saveFileDlg.FileName);
                        }
                        this.Close();
                    }
                    else
                    {
                        // A non-PDF reply is read as UTF-8 JSON. Its ReturnValue and cMess are
                        // shown joined by a colon, and the window stays open for another attempt.
                        JObject jobject = JObject.Parse(Encoding.UTF8.GetString(str));
                        ControlLibrary.MessageBoxHelper.ShowMessage(jobject["ReturnValue"].Value<string>() + ":" + jobject["cMess"].Value<string>());
                    }
                }
            }
            catch (Exception ex)
            {
                ControlLibrary.MessageBoxHelper.ShowMessage(ex.Message);
            }
        }

    }
}
