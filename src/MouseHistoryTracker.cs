/*
 * Records recent mouse positions with timestamps in a fixed ring of 30 slots, so callers can ask
 * where the pointer was a given number of seconds ago. TrackMousePosition needs to be called
 * regularly, for example once per frame; it overwrites the oldest slot and moves the write index
 * forward. GetMousePosition walks backwards through the ring from the newest entry.
 */
using UnityEngine;

public static class MouseHistoryTracker {

	private const int MAX_MOUSE_HISTROY = 30;
	
	private static MouseHistory[] mouseHistories = new MouseHistory[MAX_MOUSE_HISTROY];
	
	private static int newMouseHistory = 0;
	private static int lastHistoryUsed = -1;
	
	private static bool inited = false;
	
	private static void Init(){
		for(int i = 0; i < mouseHistories.Length; i++){
			MouseHistory history = new MouseHistory();
			history.time = -1;
			history.mousePosition = Vector3.zero;
			mouseHistories[i] = history;
		}
		inited = true;
	}
	
	public static void TrackMousePosition(){
		if(!inited){
			Init();
		}
		MouseHistory history = mouseHistories[newMouseHistory];
		
		history.mousePosition = Input.mousePosition;
		history.time = Time.time;
		
		// lastHistoryUsed records the highest slot written so far, which tells the lookup whether
		// the ring has wrapped yet.
		if(lastHistoryUsed < newMouseHistory){
			lastHistoryUsed = newMouseHistory;
		}
		
		if(++newMouseHistory >= mouseHistories.Length){
			newMouseHistory = 0;
		}
	}
	
	public static MouseHistory GetMousePosition(float timeAgo){
		
		//Get the mouse position that's closest to the amount of time ago...
		float shortestTimeDifference = 0;
		MouseHistory bestMouseMatch = null;
		// Starts at the newest entry. When the index drops below 0, it jumps to lastHistoryUsed,
		// or stops if the ring has not yet wrapped. If nothing has been recorded, the method
		// returns null.
		for(int i = newMouseHistory-1; i != newMouseHistory; i--){
			if(i < 0){
				i = lastHistoryUsed;
				if(i == newMouseHistory || lastHistoryUsed < newMouseHistory){
					break;
				}
			}
			
			MouseHistory history = mouseHistories[i];
			
			float historyTimeAgo = history.GetTimeAgo();
			
			// Entries younger than timeAgo keep replacing the match. At the first entry at least
			// timeAgo old, the search stops. That entry wins if its extra age is under 1.2 times
			// the previous entry's age. For example, with a target of 0.5, a previous entry of 0.4
			// and this entry at 0.6, 0.1 is less than 0.48, so the 0.6 entry is returned.
			if(bestMouseMatch == null || timeAgo >= historyTimeAgo || historyTimeAgo - timeAgo < shortestTimeDifference*1.2f){
				bestMouseMatch = history;
				shortestTimeDifference = historyTimeAgo;
				if(timeAgo <= historyTimeAgo){
					break;
				}
			}
			else{
				break;
			}
		}
		
		return bestMouseMatch;
	}
	
	public class MouseHistory{
		public Vector3 mousePosition;
		public float time;
		
		public float GetTimeAgo(){
			return Time.time - time;
		}
	}
}
