/*
 * Shows a gathered amount of one resource as an icon, optionally with a "+amount" label, either
 * above a world object or at a given UI position, then animates it and lets the caller take the
 * amount. After construction the caller picks an animation (ShowOnce, ShowAndMoveTo, FadeOut or
 * StartMovingTo) and then calls Update every frame. ChangeState builds the UI on entering any
 * state except DONE and tears it down on DONE. While attached to a parent object, the icon stays
 * over it because each frame adds the parent's and the camera's movement. The caller polls
 * IsReadyToCollect and takes the amount with Collect.
 */
using UnityEngine;


public class GatheredResource {

	public enum ResourceType {
		FOOD, MATERIAL, GEMS, SETTLERS, VICTORY_POINTS, TRASHES, STRIFES, ACTIONS, SPELLS, VALORS, GRITS
	}
	public enum StartPosition {
		HIGH, MEDIUM, LOW, CENTER
	}
	private enum State {
		INITIAL, SHOWING, SHOW_AND_MOVE, FADE_OUT, MOVING, DONE
	}
	
	public City city { get; private set; }
	public ResourceType resourceType {
		get {
			return resourceTypeData.ResourceType;
		}
	}

	private UITextInstance resourceLabel = null;

	private UISprite resourceSprite = null;
	private Transform parentTransform = null;
	private State state = State.INITIAL;

	private Camera camera = null;
	private Vector3 previousParentPosition;
	private Vector3 previousCameraPosition;
	
	private float showingT = 0;
	private float movingT = 0;
	private float movingSpeed = 0;
	
	private Vector3 movingStartPosition;
	private Vector3 movingTargetPosition;
	
	private int amount = 1;
	private StartPosition startPosition;
	private bool showAmount = false;
	private Vector3 spawnLocation = Vector3.zero;
	/// <summary>
	/// This field initializer runs when the instance is built and gives a tenth of the screen
	/// height, e.g. 108 for a 1080-pixel screen.
	/// </summary>
	private float collectDistance = Screen.height / 10.0f;

	/// <summary>
	/// In this world-attached form the icon follows parent; city is set only here.
	/// </summary>
	public GatheredResource(ResourceType resourceType, int amount, GameObject parent, StartPosition startPosition, Camera camera, City city) {
		this.resourceTypeData = GetAssociatedResouceData(resourceType);
		this.amount = amount;
		parentTransform = parent.transform;
		this.startPosition = startPosition;
		this.camera = camera;
		this.city = city;
	}

	/// <summary>
	/// The UI form has no parent, camera or city, so the icon stays at uiPosition plus the centring
	/// offset and position tracking never runs.
	/// </summary>
	public GatheredResource(ResourceType resourceType, int amount, Vector3 uiPosition) {
		this.resourceTypeData = GetAssociatedResouceData(resourceType);
		this.amount = amount;
		this.spawnLocation = uiPosition;
		this.startPosition = StartPosition.CENTER;
	}

	/// <summary>
	/// Each resource type maps to one shared instance that gives its icon sprite name; all eleven
	/// enum values have one.
	/// </summary>
	private interface IResourceTypeData {
		ResourceType ResourceType { get; }
		string IconSpriteName { get; }
	}

	private class FoodResourceTypeData : IResourceTypeData {
		public ResourceType ResourceType { get { return ResourceType.FOOD; } }
		public string IconSpriteName { get{ return "FoodIconSmall.png"; } }
	}

	private class MaterialResourceTypeData : IResourceTypeData {
		public ResourceType ResourceType { get { return ResourceType.MATERIAL; } }
		public string IconSpriteName { get{ return "MaterialIconSmall.png"; } }
	}

	private class GemResourceTypeData : IResourceTypeData {
		public ResourceType ResourceType { get { return ResourceType.GEMS; } }
		public string IconSpriteName { get{ return "MediumGemIcon.png"; } }
	}

	private class SettlerResourceTypeData : IResourceTypeData {
		public ResourceType ResourceType { get { return ResourceType.SETTLERS; } }
		public string IconSpriteName { get{ return "SettlerIconSmall.png"; } }
	}

	private class TrashResourceTypeData : IResourceTypeData {
		public ResourceType ResourceType { get { return ResourceType.TRASHES; } }
		public string IconSpriteName { get{ return "TrashIconSmall.png"; } }
	}

	private class VictoryPointsResourceTypeData : IResourceTypeData {
		public ResourceType ResourceType { get { return ResourceType.VICTORY_POINTS; } }
		public string IconSpriteName { get{ return "VicPointsIcon.png"; } }
	}

	private class StrifeResourceTypeData : IResourceTypeData {
		public ResourceType ResourceType { get { return ResourceType.STRIFES; } }
		public string IconSpriteName { get{ return "StrifeIcon.png"; } }
	}

	private class ActionResourceTypeData : IResourceTypeData {
		public ResourceType ResourceType { get { return ResourceType.ACTIONS; } }
		public string IconSpriteName { get{ return "ActionIcon.png"; } }
	}

	private class SpellResourceTypeData : IResourceTypeData {
		public ResourceType ResourceType { get { return ResourceType.SPELLS; } }
		public string IconSpriteName { get{ return "SpellIcon.png"; } }
	}

	private class ValorResourceTypeData : IResourceTypeData {
		public ResourceType ResourceType { get { return ResourceType.VALORS; } }
		public string IconSpriteName { get{ return "ValorIcon.png"; } }
	}

	private class GritResourceTypeData : IResourceTypeData {
		public ResourceType ResourceType { get { return ResourceType.GRITS; } }
		public string IconSpriteName { get{ return "GritIcon.png"; } }
	}

	private static FoodResourceTypeData foodResourceType = new FoodResourceTypeData();
	private static MaterialResourceTypeData materialResourceType = new MaterialResourceTypeData();
	private static GemResourceTypeData gemResourceType = new GemResourceTypeData();
	private static SettlerResourceTypeData settlerResourceType = new SettlerResourceTypeData();
	private static TrashResourceTypeData trashResourceType = new TrashResourceTypeData();
	private static VictoryPointsResourceTypeData victoryPointsResourceType = new VictoryPointsResourceTypeData();
	private static StrifeResourceTypeData strifeResourceType = new StrifeResourceTypeData();
	private static ActionResourceTypeData actionResourceType = new ActionResourceTypeData();
	private static SpellResourceTypeData spellResourceTypeData = new SpellResourceTypeData();
	private static ValorResourceTypeData valorResourceTypeData = new ValorResourceTypeData();
	private static GritResourceTypeData gritResourceTypeData = new GritResourceTypeData();

	/// <summary>
	/// The order differs from the enum (trash comes before victory points), so lookup matches on
	/// ResourceType instead of indexing.
	/// </summary>
	private static IResourceTypeData[] resourceTypeDatas = new IResourceTypeData[] {
				foodResourceType, materialResourceType, gemResourceType, settlerResourceType,
				trashResourceType, victoryPointsResourceType, strifeResourceType, actionResourceType,
				spellResourceTypeData, valorResourceTypeData, gritResourceTypeData
			};

	/// <summary>
	/// Linear search; it returns null only for a value outside the enum.
	/// </summary>
	private IResourceTypeData GetAssociatedResouceData (ResourceType resourceType){
		foreach (var resource in resourceTypeDatas) {
			if (resource.ResourceType == resourceType){
				return resource;
			}
		}
		return null;
	}

	private IResourceTypeData resourceTypeData {get; set;}

	// Update is called once per frame
	public void Update () {
		// In SHOWING, showingT climbs 0.5 per second, so the icon shows for two seconds before
		// DONE and is fully opaque from 0.6 s to 1.4 s.
		if(state == State.SHOWING) {
			showingT += Time.deltaTime * 0.5f;
			if(showingT < 1) {
				if(parentTransform != null) {
					UpdateFixedPosition();
				}
				UpdateAlpha(showingT);
			}
			else {
				ChangeState(State.DONE);
			}
		}
		else if(state == State.SHOW_AND_MOVE) {
			// In SHOW_AND_MOVE, showingT reaches 0.5 after 0.4 s, so only the rising half of the
			// alpha curve plays before the icon starts moving.
			showingT += Time.deltaTime / 0.8f;
			if(showingT < 0.5f) {
				if(parentTransform != null) {
					UpdateFixedPosition();
				}
				UpdateAlpha(showingT);
			}
			else {
				ChangeState(State.MOVING);
			}
		}
		else if(state == State.MOVING) {
			// movingSpeed is set so that the trip lasts the distance divided by half the larger
			// screen side, in seconds.
			movingT += movingSpeed * Time.deltaTime;
			if(movingT < 1) {
				UpdateMovingPosition();
			}
			else {
				ChangeState(State.DONE);
			}
		}
		else if(state == State.FADE_OUT) {
			// FADE_OUT lasts one second.
			showingT += Time.deltaTime * 1;
			if(showingT < 1) {
				UpdateFadeOut();
			}
			else {
				ChangeState(State.DONE);
			}
		}
	}
	
	public void ShowOnce() {
		ChangeState(State.SHOWING);
	}
	
	public void ShowAndMoveTo(Vector3 toPosition) {
		movingTargetPosition = toPosition;
		ChangeState(State.SHOW_AND_MOVE);
	}

	/// <summary>
	/// amount is zeroed after the state change, so a fading icon never reports ready and Collect
	/// returns 0.
	/// </summary>
	public void FadeOut() {
		ChangeState(State.FADE_OUT);
		amount = 0;
	}

	public void StartMovingTo(Vector3 toPosition) {
		movingTargetPosition = toPosition;
		ChangeState(State.MOVING);
	}
	
	public void RemoveInstantly() {
		ChangeState(State.DONE);
	}

	/// <summary>
	/// Only the moving states and DONE can return true. DONE still returns true while any amount is
	/// left, so an icon that finished or was removed without being collected can still be taken.
	/// </summary>
	public bool IsReadyToCollect() {
		if(state == State.INITIAL) {
			return false;
		}
		else if(state == State.SHOW_AND_MOVE || state == State.MOVING) {
			// Check if the resource is close enough to the movingTargetPosition to be collected
			return amount > 0 && (movingTargetPosition - resourceSprite.position).sqrMagnitude < (collectDistance * collectDistance);
		}
		else if(state == State.SHOWING) {
			return false;
		}
		else if(state == State.FADE_OUT) {
			return false;
		}
		else if(state == State.DONE) {
			return amount > 0;
		}
		return false;
	}

	public int Collect() {
		return Collect(amount);
	}

	/// <summary>
	/// Takes at most max: with amount 5, Collect(3) returns 3 and leaves 2, then Collect(10)
	/// returns 2 and leaves 0.
	/// </summary>
	public int Collect(int max) {
		int collected = Mathf.Min(max, amount);
		amount -= collected;
		return collected;
	}

	public void Destroy() {
		ChangeState(State.DONE);
	}
		
	public bool IsDone() {
		return state == State.DONE;
	}

	/// <summary>
	/// The parent-follow offset is scaled by 1 - percent, so the icon tracks its parent fully at
	/// the start of the trip and not at all at the end.
	/// </summary>
	private void UpdateMovingPosition() {
		float percent = Easing.Sinusoidal.easeInOut(movingT);
		if(parentTransform != null) {
			UpdateFixedPosition(1 - percent);
		}
		Vector3 newPos = Vector3.Lerp(movingStartPosition, movingTargetPosition, percent);
		if(resourceSprite != null) {
			Vector3 oldPos = resourceSprite.position;
			resourceSprite.position = newPos;
			float timeToDisappear = 0.5f;
			if(percent > timeToDisappear) {
				// Past the halfway mark, alpha is 2 × (1 - percent): 1 at 0.5, 0.5 at 0.75 and 0
				// on arrival.
				Color c = new Color(1, 1, 1, (percent - 1) / (timeToDisappear - 1));
				resourceSprite.color = c;
			}
			if(resourceLabel != null) {
				// The label receives the sprite's movement as a delta, so it keeps its offset from
				// the icon.
				Vector3 posOffset = newPos - oldPos;
				resourceLabel.position += posOffset;
			}
		}
	}

	private void UpdateFadeOut() {
		float percent = Easing.Sinusoidal.easeIn(showingT);
		if(parentTransform != null) {
			UpdateFixedPosition();
		}
		// The icon rises by up to 12% of the screen height from where fading began, and z is
		// shifted by 1.
		Vector3 newPos = movingStartPosition + new Vector3(0, percent * Screen.height * 0.12f, 1);
		if(resourceSprite != null) {
			Vector3 oldPos = resourceSprite.position;
			resourceSprite.position = newPos;
			UpdateAlpha(showingT);
			if(resourceLabel != null) {
				Vector3 posOffset = newPos - oldPos;
				resourceLabel.position += posOffset;
			}
		}
	}
	
	private void UpdateFixedPosition() {
		UpdateFixedPosition(1);
	}
	/// <summary>
	/// The offset is the parent's movement minus the camera's since the last call, in x and y only.
	/// movingStartPosition always takes the full offset, so a later move starts from the tracked
	/// spot. The visible icon and label take only effectPercent of it.
	/// </summary>
	private void UpdateFixedPosition(float effectPercent) {
		Vector3 parentPos = parentTransform.position;
		Vector3 camPos = Camera.main.transform.position;
		Vector3 posOffset = new Vector3(
				parentPos.x - previousParentPosition.x + previousCameraPosition.x - camPos.x,
				parentPos.y - previousParentPosition.y + previousCameraPosition.y - camPos.y,
				0
			);
		movingStartPosition += posOffset;
		posOffset *= effectPercent;
		if(resourceSprite != null) {
			resourceSprite.position += posOffset;
		}
		if(resourceLabel != null) {
			resourceLabel.position += posOffset;
		}
		// Storing these positions makes the next call apply only new movement. CreateUI sets them
		// first, so the first call measures from the spawn.
		previousCameraPosition = camPos;
		previousParentPosition = parentPos;
	}
	
	private void UpdateAlpha(bool visible) {
		UpdateAlpha(visible ? 0.5f : 0);
	}
	
	/// <summary>
	/// Alpha is 1 for t between 0.3 and 0.7. Below that range the easing input is t × 2.5, so 0.2
	/// gives 0.5. Above it the input is -10/3 × (t - 1), which falls from 1 at 0.7 to 0 at 1.
	/// </summary>
	private void UpdateAlpha(float t) {
		float alpha;
		if(Mathf.Abs(t - 0.5f) <= 0.2f) {
			alpha = 1;
		}
		else {
			alpha = Easing.Sinusoidal.easeInOut(
					t < 0.5f
					? t / 0.8f * 2
					: -10.0f / 3.0f * (t - 1)
				);
		}
		Color color = new Color(1, 1, 1, alpha);
		if(resourceLabel != null) {
			resourceLabel.color = color;
		}
		if(resourceSprite != null) {
			resourceSprite.color = color;
		}
	}
	
	private void CreateUI() {
		UIToolkit toolkit;
		if(parentTransform != null) {
			// The screen point becomes a y measured downward from the top as a negative number:
			// pos.y = 800 on a 1080 screen gives -280. z is fixed at 14.
			Vector3 pos = camera.WorldToScreenPoint(parentTransform.position);
			spawnLocation = new Vector3(pos.x, -(Screen.height - pos.y), 14);
			toolkit = Master.UI_ATLAS2b;
		}
		else {
			toolkit = Master.UI_ATLAS1;
		}
		// CreateUI runs on every state change, so the sprite is made only once and then reused.
		if(resourceSprite == null) {
			resourceSprite = toolkit.addSprite(resourceTypeData.IconSpriteName, 0, 0, 0);
			// The icon grows by a tenth for each unit above one, capped at 1.5: amount 1 gives 1,
			// 3 gives 1.2, and 6 or more gives 1.5.
			float scaleFactor = Mathf.Min(1 + (amount - 1f) / 10.0f, 1.5f);
			resourceSprite.setSize(resourceSprite.width * scaleFactor * Master.uiScale,
					resourceSprite.height * scaleFactor * Master.uiScale);
			// anchorInfo is copied out, edited and assigned back as a whole.
			UIAnchorInfo resourceSpriteAnchorInfo = resourceSprite.anchorInfo;
			resourceSpriteAnchorInfo.UIxAnchor = UIxAnchor.Center;
			resourceSpriteAnchorInfo.UIyAnchor = UIyAnchor.Center;
			resourceSprite.anchorInfo = resourceSpriteAnchorInfo;
		}

		// The vertical start is a fraction of the icon height; CENTER and any unmatched value use
		// 0.5.
		float startPositionRatio;
		if (startPosition == StartPosition.HIGH) {
			startPositionRatio =  0.93f;
		}else if (startPosition == StartPosition.MEDIUM) {
			startPositionRatio = 0.53f;
		}else if (startPosition == StartPosition.LOW) { 
			startPositionRatio = -0.07f;
		}else {
			startPositionRatio = 0.50f;
		}

		startPositionRatio *= resourceSprite.height;

		// The icon moves left by half its width, or by a full width when the label is shown so the
		// label can sit beside it.
		spawnLocation += new Vector3(resourceSprite.width * (showAmount ? -1 : -0.5f), startPositionRatio, 0);
		resourceSprite.position = spawnLocation;

		if(showAmount) {
			if(resourceLabel == null) {
				resourceLabel = Master.FONT1.addTextInstance("+" + amount, 0, 0, 0.7f * Master.uiScale, 5, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Middle);
				UIAnchorInfo resourceLabelAnchorInfo = resourceLabel.anchorInfo;
				resourceLabelAnchorInfo.UIxAnchor = UIxAnchor.Center;
				resourceLabelAnchorInfo.UIyAnchor = UIyAnchor.Center;
				resourceLabel.anchorInfo = resourceLabelAnchorInfo;
			}
			// Food's label sits 0.3 icon heights above the spawn point; every other type's label
			// sits 0.7 heights below it.
			float verticalDistance = (resourceType == ResourceType.FOOD ? 0.3f : -0.7f) * resourceSprite.height;
			resourceLabel.position = spawnLocation + new Vector3(0, verticalDistance, 0);
		}

		if(camera != null) {
			previousCameraPosition = camera.transform.position;
		}
		if(parentTransform != null) {
			previousParentPosition = parentTransform.position;
		}
	}

	private void DestroyUI() {
		if(resourceSprite != null) {
			resourceSprite.destroy();
		}
		if(resourceLabel != null) {
			resourceLabel.destroy();
		}
	}

	/// <summary>
	/// state is assigned last, after the UI work. Entering MOVING needs the sprite from CreateUI to
	/// read the start position. It also copies the start z onto the target so the lerp stays at one
	/// depth.
	/// </summary>
	private void ChangeState(State newState) {
		if(newState == State.SHOWING) {
			CreateUI();
			showingT = 0;
			UpdateAlpha(false);
		}
		else if(newState == State.SHOW_AND_MOVE) {
			CreateUI();
			showingT = 0;
			UpdateAlpha(false);
		}
		else if(newState == State.MOVING) {
			CreateUI();
			movingT = 0;
			movingStartPosition = resourceSprite.position;
			movingTargetPosition.z = movingStartPosition.z;
			// Example: on a 1920×1080 screen with 480 units to go, speed is 960 / 480 = 2, so
			// movingT reaches 1 in half a second.
			movingSpeed = 0.5f * Mathf.Max(Screen.height, Screen.width) / (movingTargetPosition - movingStartPosition).magnitude;
		}
		else if(newState == State.FADE_OUT) {
			CreateUI();
			movingStartPosition = resourceSprite.position;
			showingT = 0;
			UpdateAlpha(false);
		}
		else if(newState == State.DONE) {
			DestroyUI();
		}
		state = newState;
	}
}
