using UnityEngine;

/// <summary>
/// One attack on the world map: a player city against a nest, an enemy city or a monster army, or
/// a monster army against a player city. One of city or army is set on each side. turns counts
/// down each week; at 0 the attack is fought.
/// </summary>
public class Attack
{
	public City sourceCity;
	
	public Army sourceArmy;
	
	public City targetCity;
	
	public Army targetArmy;
	
	public int turns;
	
	public UISprite frame;
	
	public UITextInstance label;
	
	public AttackArrow arrow;
	
	public bool BeingFought
	{
		get;
		set;
	}
	
	public bool SourceIsPlayer
	{
		get { return this.sourceCity != null && this.sourceCity.playerType == City.PlayerType.Player; }
	}
	
	public City SourceBaseCity
	{
		get { return (this.sourceCity != null) ? this.sourceCity : this.sourceArmy.baseCity; }
	}
	
	public City TargetBaseCity
	{
		get { return (this.targetCity != null) ? this.targetCity : this.targetArmy.baseCity; }
	}
	
	public Tile TargetTile
	{
		get
		{
			if (this.targetCity != null)
			{
				return LevelState.mapTiles[(int)this.targetCity.cityArrayCoordinates.x, (int)this.targetCity.cityArrayCoordinates.y];
			}
			return this.targetArmy.currentTile;
		}
	}
	
	public Vector3 SourcePosition()
	{
		return (this.sourceCity != null) ? this.sourceCity.transform.position : this.sourceArmy.transform.position;
	}
	
	public Vector3 TargetPosition()
	{
		return (this.targetCity != null) ? this.targetCity.transform.position : this.targetArmy.transform.position;
	}
	
	/// <summary>
	/// The marker sits halfway between the two sides, following an army as it moves.
	/// </summary>
	public Vector3 GetPosition()
	{
		return (this.SourcePosition() + this.TargetPosition()) * 0.5f;
	}
	
	/// <summary>
	/// True when a side has neither a city nor an army left; destroyed objects count as null.
	/// </summary>
	public bool IsCorrupt()
	{
		return (this.sourceCity == null && this.sourceArmy == null) || (this.targetCity == null && this.targetArmy == null);
	}
}
