using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One achievement as Profile saves it: "id=completed=receivedByServer".
/// </summary>
public class AchievementData {
	public string id;
	public bool completed;
	public bool receivedByServer;

	public AchievementData(string id, bool completed, bool receivedByServer) {
		this.id = id;
		this.completed = completed;
		this.receivedByServer = receivedByServer;
	}
}

/// <summary>
/// Singleton holding one AchievementData per AchievementType (id = the type's name), in enum order.
/// Profile saves the list with SaveAchievements (part of SaveSettings) and it is loaded here once.
/// </summary>
public class AchievementManager {

	public enum AchievementType {
		achievement_25_victory_points,
		achievement_75_victory_points,
		achievement_150_victory_points,
		achievement_300_victory_points,
		achievement_purge_more_than_10_cards,
		achievement_purge_more_than_20_cards,
		achievement_5_monster_nests,
		achievement_10_monster_nests,
		achievement_20_monster_nests,
		achievement_40_weeks,
		achievement_60_weeks,
		achievement_100_weeks,
		achievement_140_weeks,
		achievement_80_week_siege,
		achievement_defend_the_base,
		achievement_hermit_survivor,
		achievement_explore_85_of_the_map,
		achievement_28_cities,
		achievement_card_master,
		achievement_army_of_one,
		achievement_tactician,
		achievement_spoils_of_war,
		achievement_meteor_strike
	}

	private static AchievementManager achievementManager;

	public List<AchievementData> Achievements = new List<AchievementData>();

	public static AchievementManager Instance() {
		if (achievementManager == null) {
			// The instance is set before the saved list is read: reading it can run Profile's static
			// constructor, which unlocks achievements through Instance() again.
			achievementManager = new AchievementManager();
			foreach (AchievementType type in Enum.GetValues(typeof(AchievementType))) {
				achievementManager.Achievements.Add(new AchievementData(type.ToString(), false, false));
			}
			// Saved flags are added to the ones set meanwhile, so nothing unlocked during loading is lost.
			foreach (var saved in Profile.LoadAchievements()) {
				foreach (var achievement in achievementManager.Achievements) {
					if (achievement.id == saved.id) {
						achievement.completed |= saved.completed;
						achievement.receivedByServer |= saved.receivedByServer;
					}
				}
			}
		}
		return achievementManager;
	}

	/// <summary>
	/// Marks the achievement completed and, when signed in, reports it once. Called often, so a
	/// completed and reported achievement returns at once; an unreported one is retried on each call.
	/// </summary>
	public void UnlockAchievement(AchievementType type) {
		var achievement = Achievements[(int)type];
		if (achievement.completed && achievement.receivedByServer) {
			return;
		}
		achievement.completed = true;
		if (Master.GOOGLEPLAY_STORE_ENABLED && PlayGameServices.isSignedIn()) {
			PlayGameServices.unlockAchievement(achievement.id);
			achievement.receivedByServer = true;
		}
	}
}
