/*
 * Appends formatted log lines to a per-session file under the temporary cache, and uploads every
 * stored file by HTTP POST on start and when the app resumes. Log reaches the live instance
 * through a static field set in OnAwake. The upload coroutine sends files one at a time, deletes
 * each on success and stops at the first error. OnPlayerUpdate acts as a 30-second watchdog on the
 * current request. isPosting and isValid are shared flags: one keeps uploads from overlapping, the
 * other stops them for the rest of the session after a failure.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class LocalStoredLogManager : LocalMono
{
    public string AppName;
    public bool IsNotDestroyed;

    private string basePath;
    private string currentFile;

    private bool isPosting;
    private bool isValid;
    private WWW wwwConnection;
    private DateTime? forTimeout;
    /// <summary>
    /// Set in OnAwake, so the last instance to wake receives all Log calls.
    /// </summary>
    private static LocalStoredLogManager TheInstance;

    #region Global Setting

    public static void Log(string format, params object[] args)
    {
        if(TheInstance == null)
        {
            // 아직 초기화 되지 않았음.
            return;
        }

        // The text goes through string.Format, so literal braces in format must be doubled.
        TheInstance.processLog(string.Format(format, args));
    }
    #endregion

    #region Local Property

    private string logFile
    {
        get
        {
            return Path.Combine(basePath, currentFile);
        }
    }
    #endregion

    #region Events
    protected override void OnAwake()
    {
        base.OnAwake();
        TheInstance = this;
        // Uploading is enabled only when IPv4Checker.IsLocalAddress accepts the player's address.
        // Nothing in this class sets isValid back to true afterwards.
        isValid = IPv4Checker.IsLocalAddress(Network.player.ipAddress);

        if(string.IsNullOrEmpty(AppName))
        {
            AppName = "LocalStoredLogManager";
        }

        if(IsNotDestroyed)
        {
            DoNotDestroyMeOnLoad();
        }

        this.basePath = Path.Combine(Path.Combine(Application.temporaryCachePath, "storedLog"), AppName);

        // create directory.
        Directory.CreateDirectory(this.basePath);

        // Each session gets a new file name, so files from earlier sessions stay in basePath until
        // they are uploaded.
        this.currentFile = string.Format("{0}.log", Guid.NewGuid().ToString("N"));
        this.isPosting = false;
        this.forTimeout = null;
    }

    protected override void OnStart()
    {
        base.OnStart();
        PostLog();
    }

    protected override void OnAppPause(bool isPause)
    {
        base.OnAppPause(isPause);

        if(isPause == false)
            PostLog();
    }
    #endregion

    #region Core
    // 원활한 작업을 위해서는 로그 하나당 파일 하나가 되어야 하지만 성능상 이슈가 있을 듯 해서 일단 이렇게 진행하자.
    private void processLog(string line)
    {
        // AppendAllText creates the file on the first line.
        File.AppendAllText(this.logFile, string.Format("{0}\n", line));
    }
    #endregion

    #region Thread
    // delayed로 동작하는 로그를 처리하는 루틴 / 역시 코루틴으로 처리한다.
    private void PostLog()
    {
        StartCoroutine(processPostLog());
    }

    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();

        if(forTimeout != null)
        {
            var res = DateTime.UtcNow - forTimeout.Value;

            // For example, a request started 31 seconds ago is disposed here, and processPostLog
            // aborts when it next finds wwwConnection null.
            if(res.TotalSeconds > 30)
            {
                this.wwwConnection.Dispose();
                this.wwwConnection = null;
                this.isValid = false;
                this.forTimeout = null;
            }
        }
    }

    private IEnumerator processPostLog()
    {
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            isValid = false;
            yield break;
        }

        if(isValid == false)
            yield break;

        // Keeps the coroutines started by OnStart and by a resume from uploading at the same time.
        if(isPosting == true)
            yield break;

        isPosting = true;

        // The list is taken before currentFile is renamed below. The file being written now is
        // therefore part of this batch, and later lines go to a fresh file outside it.
        var files = Directory.GetFiles(this.basePath);

        if(files.Length <= 0)
        {
            isPosting = false;
            yield break;
        }

        currentFile = string.Format("{0}.log", Guid.NewGuid().ToString("N"));

        foreach(var file in files)
        {
            WWWForm form = new WWWForm();

            form.AddBinaryData("log", File.ReadAllBytes(file));
            form.AddField("app", AppName);

            var writerName = SystemInfo.deviceModel;
            if(string.IsNullOrEmpty(writerName))
            {
                // Falls back to the IP address when the device model is empty.
                writerName = Network.player.ipAddress;
            }

            form.AddField("name", writerName);

            forTimeout = DateTime.UtcNow;
            wwwConnection = new WWW(@"http://203.0.113.34/log/f.php", form);
            while(wwwConnection.isDone == false)
            {
                // The null check after resuming catches a connection that the watchdog in
                // OnPlayerUpdate has disposed.
                yield return wwwConnection;

                if(wwwConnection == null)
                {
                    // disposed. reset.
                    isValid = false;
                    isPosting = false;
                    yield break;
                }
            }

            // Clears the timestamp so the watchdog stops once the request completes.
            forTimeout = null;

            if(string.IsNullOrEmpty(wwwConnection.error))
            {
                // Only a successfully posted file is deleted; on error the remaining files stay on
                // disk.
                File.Delete(file);
            }
            else
            {
                // reset.
                isValid = false;
                isPosting = false;
                this.wwwConnection.Dispose();
                yield break;
            }

            wwwConnection.Dispose();
        }

        isPosting = false;
    }

    #endregion
}
