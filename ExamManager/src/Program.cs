/*
 * Starts the main program. It configures log4net, reads four setting.ini lines into CGlobal, and
 * asks the version URL whether to update, possibly running frmUpdate. It then refreshes a scanner
 * settings file and runs frmStart until that window closes. A missing or short setting.ini ends
 * the program before any network call, while a failed or empty version check is only logged.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Newtonsoft.Json;
using log4net;

namespace ExamManager
{
    static class Program
    {
        /// <summary>
        /// 升级检查，调用Web接口
        /// </summary>
        static bool CheckUpdate(string strRequestUrl, string strRequestJson, ref string strResponseJson)
        {
            // Any failure from connecting through reading returns false and leaves strResponseJson
            // unchanged, so the caller treats it as having no update information.
            try
            {
                //创建url请求对象
                HttpWebRequest htpRequest = (HttpWebRequest)WebRequest.Create(strRequestUrl);

                //根据web接口的要求设置请求的参数
                htpRequest.ContentType = "application/json";
                htpRequest.Method = "POST";
                htpRequest.KeepAlive = false;
                // HTTP/1.0 with keep-alive off means each check opens and closes its own
                // connection.
                htpRequest.ProtocolVersion = HttpVersion.Version10;

                //根据发送JSON参数
                using (StreamWriter sw = new StreamWriter(htpRequest.GetRequestStream()))
                {
                    sw.Write(strRequestJson);
                    sw.Flush();
                    sw.Close();
                }

                // 执行请求操作
                HttpWebResponse htpResponse = htpRequest.GetResponse() as HttpWebResponse;

                //返回请求响应流并解析StreamReader
                using (StreamReader sr = new StreamReader(htpResponse.GetResponseStream()))
                {
                    string strResult = sr.ReadToEnd();
                    // An empty body counts as a failed check, and strResponseJson is set only for
                    // a non-empty reply.
                    if (strResult == string.Empty)
                    {
                        return false;
                    }
                    else
                    {
                        strResponseJson = strResult;
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            } 
        }
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // log4net.config is read from the executable's folder, not from the working directory.
            string strFileNameCfgLog = AppDomain.CurrentDomain.BaseDirectory + @"log4net.config";
            log4net.Config.XmlConfigurator.Configure(new FileInfo(strFileNameCfgLog));
            ILog log = LogManager.GetLogger(typeof(Program));
            log.Info("\r\n\r\n\r\n程序启动");

            try
            {
                // This path is relative to the executable's folder, whereas the helper process
                // reads setting.ini from its working directory.
                string[] sLines = File.ReadAllLines(Application.StartupPath + "\\" + "setting.ini");
                if (sLines != null)
                {
                    // Lines are taken by position as upload URL, old URL, version URL and version.
                    // Any extra lines are ignored.
                    if (sLines.Length < 4)
                    {
                        MessageBox.Show("配置文件出错，程序将退出" + string.Join("\r\n", sLines));
                        Application.Exit();
                        return;
                    }
                    CGlobal.url = sLines[0];
                    CGlobal.url_old = sLines[1];
                    CGlobal.strVersionUrl = sLines[2];
                    CGlobal.strVersion = sLines[3];
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("配置文件出错，程序将退出" + ex.ToString());
                Application.Exit();
                return;
            }
           
            try
            {
                // The posted body is a JSON object whose single version field holds the fourth
                // setting.ini line.
                tagCurrentVersion ver=new tagCurrentVersion();
                ver.version = CGlobal.strVersion;
                // 将版本对象序列化成 JSON 字符串
                string strRequestJson = JsonConvert.SerializeObject(ver);
                string strResponseJson = null;
                bool bIsCheck = CheckUpdate(CGlobal.strVersionUrl, strRequestJson, ref strResponseJson);
                if (bIsCheck)
                {
                    log.Info("检查升级：" + strResponseJson);
                    // Any deserialization error reaches the outer catch, which shows the exception
                    // and lets startup continue.
                    tagResponseVersion respVersion = JsonConvert.DeserializeObject<tagResponseVersion>(strResponseJson);
                    if (respVersion.status == 0 && respVersion.data.updatetrategy == 2)//强制升级
                    {
                        if (respVersion.data.appURL != string.Empty)
                        {
                            Application.EnableVisualStyles();
                            // This fixes the text rendering default for the whole process, which
                            // is why the later call before frmStart is wrapped in a try.
                            Application.SetCompatibleTextRenderingDefault(false);
                            // frmUpdate exits the process after starting the downloaded file. If
                            // the download fails, the form closes and startup continues with the
                            // current version.
                            Application.Run(new frmUpdate(respVersion.data.appURL));
                        }
                    }
                    if (respVersion.status == 0 && respVersion.data.updatetrategy == 1)//提示升级
                    {
                        if (respVersion.data.appURL != string.Empty)
                        {
                            // The check accepts both OK and Yes, though this box only offers OK
                            // and Cancel.
                            DialogResult ret= MessageBox.Show("检测到新版本，是否升级？", "升级", MessageBoxButtons.OKCancel);
                            if(ret== DialogResult.OK || ret== DialogResult.Yes)
                            {
                                Application.EnableVisualStyles();
                                Application.SetCompatibleTextRenderingDefault(false);
                                Application.Run(new frmUpdate(respVersion.data.appURL));
                            }
                        }
                    }
                }
                else
                {
                    log.Info("检查升级失败");
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

            //copy find
            try
            {
                // Clears the per-user scanner settings folder, skipping any file that cannot be
                // deleted. It then copies 0000.ssf from the working directory into that folder.
                // Without overwrite, File.Copy throws if a file of that name remains, and the
                // outer catch swallows the error.
                string evnStr = "C:\\Users\\" + Environment.UserName + "\\AppData\\Roaming\\EPSON\\ESCNDV\\ES00FC";
                if (Directory.Exists(evnStr))
                {
                    string[] arrayFile = Directory.GetFiles(evnStr);
                    foreach (string strFile in arrayFile)
                    {
                        if (File.Exists(strFile))
                        {
                            try
                            {
                                File.Delete(strFile);
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
                if (Directory.Exists(evnStr))
                {
                    File.Copy("0000.ssf", evnStr + "\\0000.ssf");
                }
            }
            catch (Exception)
            {

            }
            
            //copy find
            try
            {
                if (Directory.Exists("C:\\Windows\\twain_32\\escndv\\es00fc"))
                {
                    // Here overwrite is allowed, so an existing 0000.ssf is replaced.
                    File.Copy("0000.ssf", "C:\\Windows\\twain_32\\escndv\\es00fc\\0000.ssf", true);
                }
            }
            catch (Exception)
            {

            }
            try
            {
                Application.EnableVisualStyles();
                // After the update window the default is already set, and setting it again throws.
                try
                {
                    Application.SetCompatibleTextRenderingDefault(false);
                }
                catch (InvalidOperationException)
                {
                }
                // Runs until frmStart closes. An exception that escapes the message loop is logged
                // and shown to the user.
                Application.Run(new frmStart());
                log.Info("程序退出");
            }
            catch (Exception ex)
            {
                log.Error("程序异常退出", ex);
                MessageBox.Show(ex.ToString());
            }
        }
    }
}
