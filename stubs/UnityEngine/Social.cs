// Part of the Unity engine stand-in: the social platform (achievements, Game Center). Plain: the local
// user is never signed in, no achievements load and every report fails.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string id { get; }
    }

    public interface IAchievement
    {
        string id { get; }
    }

    // The user of a platform nobody signs in to.
    public class LocalUser : ILocalUser
    {
        public string id => "0";
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    public class GameCenterPlatform { }
}

namespace UnityEngine
{
    public static class Social
    {
        public static ILocalUser localUser { get; } = new LocalUser();
        public static void LoadAchievements(Action<IAchievement[]> callback) => callback?.Invoke(new IAchievement[0]);
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);
        public static void ShowAchievementsUI() { }
    }
}
