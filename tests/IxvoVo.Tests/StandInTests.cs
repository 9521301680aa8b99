using IxvoVo.Multiplayer;
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;
using Xunit;

namespace IxvoVo.Tests;

// Jobs that reach the engine's render loop and the asset server, through the start joined to the design application.
public partial class StartTests
{
    // The asset server's avatar list, in a folder that properties.txt's assetsUrl names as a file: URL.
    internal static string AssetsUrl()
    {
        string lists = Path.Combine(AppContext.BaseDirectory, "assets", "ICEavatarsData", "3");
        Directory.CreateDirectory(lists);
        File.WriteAllText(Path.Combine(lists, "available_avatars.txt"), "Simple:\nRobot;robot_avatar;RobotAvatar\nSkeleton:\nMannequin;mannequin_avatar;MannequinAvatar\n");
        return new Uri(Path.Combine(AppContext.BaseDirectory, "assets")).AbsoluteUri;
    }

    [Fact]
    public void ScreenshotsOfTwoSizesComeBackAsImagesOfThoseSizes()
    {
        Send("SCH_SCR", new MessageDataBuilder().putLong("ID", 1).putFloat("F", 60).putIntArray("D", new[] { 320, 200 }).putBooleanArray("O", new bool[4]).build());
        Send("SCH_SCR", new MessageDataBuilder().putLong("ID", 2).putFloat("F", -1).putIntArray("D", new[] { 64, 48 }).putBooleanArray("O", new bool[4]).build());

        var sizes = new List<(long, int, int)>();
        Assert.True(Frames(() =>
        {
            while (host.received.TryTake(out var got)) if (got.code == "SND_SCR")
            {
                var image = new Texture2D(1, 1);
                Assert.True(image.LoadImage(got.data.getIntArray("D").Select(b => (byte)b).ToArray()));
                sizes.Add((got.data.getLong("ID"), image.width, image.height));
            }
            return sizes.Count == 2;
        }, 20000), "two SND_SCR");
        Assert.Equal(new[] { (1L, 320, 200), (2L, 64, 48) }, sizes);
    }

    // Each player gets the asset server's default avatar, so a second list that drops a player updates the one kept.
    [Fact]
    public void TwoPlayerListsInARowTheSecondDroppingAPlayerBothRun()
    {
        Assert.True(Frames(() => AssetBundleLoaderManager.Instance.AvatarExists("Robot")), "avatar list read");
        // The asset folder has no item list: its failed download is counted too, which ends a bundle load's wait for both lists.
        var lists = typeof(AssetBundleLoaderManager).GetField("available_bundles", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        Assert.True(Frames(() => (int)lists.GetValue(AssetBundleLoaderManager.Instance) == 2), "both lists answered");

        Send("UPDATE_LIST_OF_PLAYERS", Players(11, 12));
        Send("UPDATE_LIST_OF_PLAYERS", Players(11));
        Send("FILE_NAME", new MessageDataBuilder().putString("F_NAME", "After.ice").build());

        Assert.True(Frames(() => Settings.IceFileName == "After.ice"), "the queue ran on");
        Dictionary<long, Player> players = MultiplayerManager.Instance.GetPlayersSnapshot();
        Assert.Equal(new[] { 11L }, players.Keys);
        Assert.Equal("Robot", players[11].playerDescription.avatarChoiceString);
    }

    internal static MessageData Players(params long[] ids)
    {
        string[] each(string value) => ids.Select(_ => value).ToArray();
        return new MessageDataBuilder().putLongArray("UNIQUE_IDS", ids).putStringArray("IDENTIFIERS", ids.Select(id => "Player " + id).ToArray())
            .putStringArray("PLAYER_TYPES", each("USER_ACTOR")).putFloatArray("AC", new float[ids.Length * 3]).putLongArray("FIDS", ids)
            .putStringArray("DTS", each("PC")).putStringArray("TANS", each("Lab")).putStringArray("SKNS", each("")).putStringArray("ACS", each("Unknown"))
            .putStringArray("VOICE_NAMES", each("")).build();
    }
}
