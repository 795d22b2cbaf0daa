using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

// The master list and the asset bundles from the server stand-in, through the game's MasterListManager, ABLoader,
// AssetBundleCacheManager and LocalCaching, driven frame by frame as the game runs them.
public class DownloadTests : EngineRun
{
    class Host : MonoBehaviour { }

    // WaitingScene's part (master list, then every table into the cache) and TitleScene's (load them, init the masters).
    class TablesScene : HSDLocalScene
    {
        public AssetBundleCacheManager Cache;
        public bool Done, Failed;

        public void DownloadAndInitAllTables()
        {
            masterListManager = new MasterListManager();
            masterListManager.StartLoadMaster(this, () =>
            {
                var next = new Dictionary<ABLocalURL, bool>();
                foreach (var p in WaitingScene.AllTableAssetBundlePathes) next[masterListManager.GetABUrl(p)] = true;
                Cache = new AssetBundleCacheManager();
                Cache.OnDownloadFinished = () =>
                {
                    InitReserveLoading();
                    AddReserveLoadingAllTablesAssetBundles();
                    StartReservedDownload(() => { InitInstanceAllTable(); Done = true; });
                };
                Cache.DownloadForCache(this, masterListManager.Resolve(next), LaLoader, () => Failed = true);
            }, () => Failed = true);
        }
    }

    static void Until(Func<bool> done, int frames = 1500)
    {
        for (int i = 0; i < frames && !done(); i++) { Frames.Step(); Thread.Sleep(1); }
        Assert.True(done(), "not done within " + frames + " frames");
    }

    static int Requests(ServerRun server, string relPath) { return Regex.Matches(server.Log, "GET /bc/android/assetbundles/" + Regex.Escape(relPath) + @"\?\S* -> 200").Count; }

    static MasterListManager MasterList(MonoBehaviour host)
    {
        var list = new MasterListManager();
        bool loaded = false;
        list.StartLoadMaster(host, () => loaded = true, () => Assert.Fail("master list"));
        Until(() => loaded);
        return list;
    }

    static ABResult Load(MonoBehaviour host, ABLoader loader, ABLocalURL url)
    {
        ABResult ok = null, error = null;
        loader.StartLoading(host, url, r => ok = r, r => error = r);
        Until(() => ok != null || error != null);
        return ok ?? error;
    }

    [Fact]
    public void AllTablesAreDownloadedOnceThenTakenFromTheCacheAndReadByTheMasters()
    {
        using (var server = new ServerRun())
        {
            var tables = WaitingScene.AllTableAssetBundlePathes.Distinct().ToList();
            var scene = new GameObject("Title").AddComponent<TablesScene>();
            scene.DownloadAndInitAllTables();
            Until(() => scene.Done || scene.Failed, 3000);
            Assert.True(scene.Done);
            Assert.Equal(tables.Count, scene.Cache.TotalDownloads);
            Assert.Equal(10, CharaPersonalMaster.GetAllChara().Count);
            Assert.Equal("ウッドソード", ItemsMaster.GetEntry(1001).ItemName);
            Assert.Equal(3, QuestMaster.GetQuestEntries(1).Count);
            Assert.NotNull(LoginBonusMaster.GetEntry("001"));

            Frames.Reset();                                  // the program starts again with the same save
            scene = new GameObject("Title").AddComponent<TablesScene>();
            scene.DownloadAndInitAllTables();
            Until(() => scene.Done || scene.Failed, 3000);
            Assert.True(scene.Done);
            Assert.Equal(0, scene.Cache.TotalDownloads);
            Assert.All(tables, p => Assert.Equal(1, Requests(server, p)));
        }
    }

    [Fact]
    public void ALoadedBundleIsSharedAndReleasedWhenItsReferencesReachZero()
    {
        using (var server = new ServerRun())
        {
            var host = new GameObject("host").AddComponent<Host>();
            var url = MasterList(host).GetABUrl(CharactorMaster.AssetBundlePath);
            var loader = new ABLoader();
            var res = Load(host, loader, url);
            Assert.False(res.IsError);
            Assert.Same(res, Load(host, loader, url));       // the second load is the first one's, not a request
            Assert.Equal(1, Requests(server, url.OriginalRelPath));
            var bundle = res.GetWWW().assetBundle;
            Assert.NotEmpty(bundle.GetFirstAssetAsString());

            loader.ReleaseByRefCount();                      // nobody took it yet: kept
            Assert.True(loader.HasCache(url));
            res.AddRef();
            res.AddRef();
            res.RelRef();
            loader.ReleaseByRefCount();
            Assert.True(loader.HasCache(url));
            res.RelRef();
            loader.ReleaseByRefCount();
            Assert.False(loader.HasCache(url));
            Assert.True(bundle == null);                     // unloaded
        }
    }

    [Fact]
    public void AMissingBundleOrMasterListReachesTheErrorPath()
    {
        var host = new GameObject("host").AddComponent<Host>();
        Environment.SetEnvironmentVariable("HSD_SERVER", null);
        bool listFailed = false;
        new MasterListManager().StartLoadMaster(host, () => Assert.Fail("loaded offline"), () => listFailed = true);
        Until(() => listFailed, 60);

        using (var server = new ServerRun())
        {
            var url = MasterList(host).GetABUrl("assets/exportitemroot/tables/no_such_master.txt.mobile");
            Assert.False(url.IsResolved);
            var loader = new ABLoader();
            Assert.True(Load(host, loader, url).IsError);    // not on the list: refused without a request

            bool cacheFailed = false;
            var cache = new AssetBundleCacheManager();
            cache.DownloadForCache(host, new List<ABLocalURL> { url }, loader, () => cacheFailed = true);
            Until(() => cacheFailed);                        // asked for anyway: the server's 404
            Assert.Single(Regex.Matches(server.Log, @"no_such_master\.txt\.mobile\?nocache=\S* -> 404"));
            Assert.False(LocalCaching.CheckAvairable(url));

            // a window's bundle missing: its error is told, and the requests still end (the window shows without it)
            typeof(HSDLocalScene).GetField("masterListManager", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, MasterList(host));
            bool shown = false, told = false;
            new GameObject("Title").AddComponent<TablesScene>().RequestAssetBundles(new[] { url.OriginalRelPath }, () => shown = true, () => told = true);
            Until(() => shown);
            Assert.True(told);
        }
    }
}
