/*
 * Base class whose Init, Update, Save and Exit hooks do nothing unless overridden.
 */
using UnityEngine;

public class GameState
{
	protected Master master = null;

	public virtual void Init() {}
  public virtual void Update() {}
	public virtual void Save() {}
	public virtual void Exit(bool exitingGame) {}

}
