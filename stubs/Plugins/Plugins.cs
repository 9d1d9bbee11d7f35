// Stand-in for the phone-store plugins (rating/web view, Google sign-in and scores, Amazon GameCircle, analytics, crash reports): calls are logged;
// the sign-in service is signed out until authenticate() is called (then isSignedIn() is true), and GameCircle is never ready.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum GPGToastPlacement { Top }

public static class EtceteraAndroid {
	public static void askForReview(int count1, int count2, int count3, string title, string message, bool amazonStore) {
		Debug.Log($"EtceteraAndroid.askForReview({count1}, {count2}, {count3}, \"{title}\", \"{message}\", {amazonStore})");
	}

	public static void showWebView(string url) {
		Debug.Log($"EtceteraAndroid.showWebView(\"{url}\")");
	}
}

// Signed out until authenticate() is called.
public static class PlayGameServices {
	private static bool signedIn;

	public static void init(string appId, bool option1, bool option2, bool option3) {
		Debug.Log($"PlayGameServices.init(\"{appId}\", {option1}, {option2}, {option3})");
	}

	public static void setWelcomeBackToastSettings(GPGToastPlacement placement, int offset) {
		Debug.Log($"PlayGameServices.setWelcomeBackToastSettings({placement}, {offset})");
	}

	public static void setAchievementToastSettings(GPGToastPlacement placement, int offset) {
		Debug.Log($"PlayGameServices.setAchievementToastSettings({placement}, {offset})");
	}

	public static void authenticate() {
		Debug.Log("PlayGameServices.authenticate()");
		// Sign-in here succeeds at once with no account; the real Play Games plugin signs in
		// asynchronously and can fail or be cancelled.
		signedIn = true;
	}

	public static bool isSignedIn() {
		return signedIn;
	}

	public static void showAchievements() {
		Debug.Log("PlayGameServices.showAchievements()");
	}

	public static void showLeaderboard(string leaderboardId) {
		Debug.Log($"PlayGameServices.showLeaderboard(\"{leaderboardId}\")");
	}

	public static void submitScore(string leaderboardId, long score) {
		Debug.Log($"PlayGameServices.submitScore(\"{leaderboardId}\", {score})");
	}

	public static void unlockAchievement(string achievementId) {
		Debug.Log($"PlayGameServices.unlockAchievement(\"{achievementId}\")");
	}
}

public static class FlurryAndroid {
	public static void onStartSession(string apiKey, bool option1, bool option2) {
		Debug.Log($"FlurryAndroid.onStartSession(\"{apiKey}\", {option1}, {option2})");
	}

	public static void logEvent(string eventName, Dictionary<string, string> parameters) {
		Debug.Log($"FlurryAndroid.logEvent(\"{eventName}\", {{{string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value))}}})");
	}
}

public static class CrittercismAndroid {
	public static void _OnDebugLogCallbackHandler(string name, string stack, LogType type) {
		Debug.Log($"CrittercismAndroid._OnDebugLogCallbackHandler(\"{name}\", \"{stack}\", {type})");
	}
}

// GameCircle: the service is never ready.
public static class AGSClient {
	public static void Init(bool alwaysSendPopUps, bool enableAchievements, bool enableGameCircle) {
		Debug.Log($"AGSClient.Init({alwaysSendPopUps}, {enableAchievements}, {enableGameCircle})");
	}

	public static bool IsServiceReady() {
		// The real GameCircle client reports ready once Init has connected; this stub returns
		// false unconditionally.
		return false;
	}
}

public static class AGSAchievementsClient {
	public static void ShowAchievementsOverlay() {
		Debug.Log("AGSAchievementsClient.ShowAchievementsOverlay()");
	}
}

public static class AGSLeaderboardsClient {
	public static void SubmitScore(string leaderboardId, long score, int option) {
		Debug.Log($"AGSLeaderboardsClient.SubmitScore(\"{leaderboardId}\", {score}, {option})");
	}

	public static void ShowLeaderboardsOverlay() {
		Debug.Log("AGSLeaderboardsClient.ShowLeaderboardsOverlay()");
	}
}
