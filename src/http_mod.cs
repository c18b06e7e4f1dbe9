/*
 * Forms the download address of the main program from the chosen server base and checks with an
 * HTTP HEAD request that the file exists. The address goes into rtn_path before the request, so
 * callers see it even when the check fails.
 */
using System;
using System.Net;
using Microsoft.VisualBasic.CompilerServices;

namespace HDM330Downloader
{
    [StandardModule]
    sealed class http_mod
    {
        public static string _domain_kb = "";

        public static bool getNewProgramFilePath(string[] cmds, ref string rtn_path)
        {
            if (_domain_kb == "")
            {
                return false;
            }

            // gTestFlag adds 'test/', e.g. base 'tst/' becomes 'tst/test/'.
            string url = _domain_kb + (Common.gTestFlag ? "test/" : "") + Common.ExeFile;

            if ((cmds.Length > 1) && cmds[1].Trim().StartsWith("v="))
            {
                url = url + "?" + cmds[1].Trim();
            }

            rtn_path = url;

            WebResponse objResp = null;
            try
            {
                HttpWebRequest objReq = (HttpWebRequest)WebRequest.Create(url);
                objReq.Method = "HEAD";
                objResp = objReq.GetResponse();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including an error status that makes GetResponse throw, ends as
                // false.
                DebugModule.PrintLog("新プログラム確認失敗：" + url + " " + ex.Message);
                return false;
            }
            finally
            {
                if (!(objResp is null))
                {
                    objResp.Close();
                }
            }
        }
    }
}
