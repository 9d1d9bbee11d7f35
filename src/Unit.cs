/*
 * Drives one board unit: stats that subclasses set in SetUnitParameters, status flags that gate
 * moving, attacking and taking damage, an HP bar made of numbered dots, animations, arrow flight
 * and turning toward a target. The hitPoints setter records startHP on the first assignment, and
 * the HP bar colours each dot by comparing its number with both hitPoints and startHP. Paralysis
 * and halting spawn and remove particle or icon objects parented to the unit. Animations are
 * driven through Animator parameters, with one-shot actions sent as a one-frame bool pulse.
 * CreateHPBar must run before Damage, Heal or UpdateHPDots, since all of them use myUnitHPBar.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class Unit : MonoBehaviour
{

    public enum Type
    {
        Swordsman,
        Archer,
        Cavalry,

        Monster_Archer,
        Monster_Swordsman,
        Monster_Cavalry,
        Monster_SuperSwordsman,

        Count,
        Initial
    }

    public enum AnimationType
    {
        Idle,
        Walk,
        Attack,
        Melee,
        Die
    }

    public Type type = Type.Initial;
    public GameObject doubleDamageIcon;
    public GameObject parentMesh;
    public GameObject mesh;
    public GameObject pawn;
    public List<GameObject> WeaponTrails;
    private GameObject paralyzedEffect;
    private GameObject haltedEffect;
    public Tile currentTile;
    public Tile targetTile;

    /// <summary>
    /// Holds the x and y step; subclasses set it to { 1, 0 }, and InvertXAxis and InvertYAxis flip
    /// the sign of one component.
    /// </summary>
    public int[] movePattern = new int[2];

    /// <summary>
    /// Static and shared by every unit; each instance's Awake loads them again.
    /// </summary>
    public static Material greenDotMaterial;
    public static Material blackDotMaterial;
    public static Material blueDotMaterial;

    private int hitPointsValue = 0;
    /// <summary>
    /// Damage reduced by Damage(points, true), clamped so it never drops below 0.
    /// </summary>
    public int futureDamage = 0;
    public int startHP;


    /// <summary>
    /// The first assignment made while startHP is 0 also becomes startHP; with SetUnitParameters
    /// setting hitPoints = 3, startHP becomes 3, and later damage to 0 leaves startHP at 3.
    /// </summary>
    public int hitPoints
    {
        get { return hitPointsValue; }
        set {
            if (startHP == 0) {
                startHP = value;
            }
            hitPointsValue = value;
        }
    }

    public int damage;
    public int secondaryDamage;

    private bool isInvulnerableValue;

    private int paralizedForTurnsValue;
    public bool willNotMoveOneTurn;
    

    public bool isInvulnerable
    {
        get { return isInvulnerableValue; }
        set {
            if (isInvulnerableValue != value) {
                isInvulnerableValue = value;
            }
        }
    }

    /// <summary>
    /// Negative values are stored as 0. The particle is created only when the count goes from 0 to
    /// above 0, and stopped only when it goes back to 0, so 2 to 1 leaves it alone while 1 to 0
    /// stops it.
    /// </summary>
    public int paralyzedForTurns
    {
        get { return paralizedForTurnsValue; }
        set {
            value = Mathf.Max(0, value);
            if (paralizedForTurnsValue != value) {
                bool beforeValue = paralizedForTurnsValue > 0;
                bool afterValue = value > 0;
                paralizedForTurnsValue = value;
                if (beforeValue != afterValue) {
                    if (afterValue) {
                        paralyzedEffect = (GameObject)Instantiate(Resources.Load("Prefabs/Particles/CombatState/Paralyzed"), transform.position, Quaternion.identity);
                        paralyzedEffect.transform.parent = transform;
                    }
                    else {
                        paralyzedEffect.particleSystem.Stop();
                        // The one-second delay lets the stopped particles fade before the object
                        // is removed.
                        Destroy(paralyzedEffect, 1);
                    }
                }
            }
        }
    }

    public bool hasBeenHealed { get; set; }

    public int[,] attackArea;
    public bool playerUnit;
    public bool isMoving;
    public bool isRotating = false;
    public GameObject myUnitHPBar;
    public bool HasMovedThisTurn { get; set; }

    private bool selectable;
    private Quaternion startRotation;
    private float startHeight;

    private float extraScale;

    #region methods

   
    public void Awake()
    {
        greenDotMaterial = (Material)Resources.Load("Materials/Battle/HP_Green_Material");
        blackDotMaterial = (Material)Resources.Load("Materials/Battle/HP_Black_Material");
        blueDotMaterial = (Material)Resources.Load("Materials/Battle/HP_Blue_Material");
    }

    /// <summary>
    /// While selectable, the pawn's tint alpha ping-pongs between 0 and 0.5, rising over about a
    /// third of a second and falling over the next third; exceptions are logged as warnings instead
    /// of being thrown out of Update.
    /// </summary>
    void Update()
    {
        if (Master.DISABLED) return;
        try
        {
            if (selectable)
            {
                Color color = pawn.renderer.material.GetColor("_TintColor");
                color.a = Mathf.PingPong(Time.time * 1.5f, 0.5f);
                pawn.renderer.material.SetColor("_TintColor", color);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning(e);
        }
    }

    

    /// <summary>
    /// Monster_SuperSwordsman is not listed, so it returns false here along with both archer types.
    /// </summary>
    public bool IsMelee { get { return type == Type.Cavalry || type == Type.Swordsman || type == Type.Monster_Cavalry || type == Type.Monster_Swordsman; } }

    public virtual void SetUnitParameters()
    {
        PlayAnimation(AnimationType.Idle);
    }

    /// <summary>
    /// True means the unit is dead or at 0 HP.
    /// </summary>
    public bool CheckHitPoints()
    {
        if (hitPoints <= 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public void InvertYAxis() {
        movePattern[1] = -movePattern[1];
    }

    public void InvertXAxis() {
        movePattern[0] = -movePattern[0];
    }

    public bool CanAttack()
    {
        return paralyzedForTurns <= 0 && hitPoints > 0;
    }

    public bool CanBeAttacked()
    {
        return hitPoints > 0;
    }

    public bool CanBeDamaged()
    {
        return !isInvulnerable && hitPoints > 0;
    }

    /// <summary>
    /// A card effect overrides the one-turn halt but not paralysis.
    /// </summary>
    public bool CanMove(bool fromCardEffect)
    {
        return (fromCardEffect || !willNotMoveOneTurn) && !(paralyzedForTurns > 0);
    }

    public void WillNotMoveOneTurn(bool willNotMove)
    {
      willNotMoveOneTurn = willNotMove;
        if (willNotMove) {
          if (haltedEffect == null) {
              // The icon is raised 50 on y only while CombatState.playerDoubleDamage is 0 or less,
              // sits 150 lower on z than the unit, and the null check keeps it from being created
              // twice.
              haltedEffect = (GameObject)Instantiate(Resources.Load("Prefabs/CombatState/AllHalt"), new Vector3(transform.position.x, transform.position.y + (CombatState.playerDoubleDamage > 0 ? 0 : 50), transform.position.z - 150), Quaternion.Euler(90, 180, 0));
              haltedEffect.transform.parent = transform;
              haltedEffect.transform.localScale = new Vector3(0.5f,0.5f,0.5f);
          }
        } else {
              Destroy(haltedEffect);
              haltedEffect = null;
        }

    }

    public bool TryStartMoving(Tile targetTile, bool fromCardEffect = false)
    {
        if (CanMove(fromCardEffect))
        {
            this.targetTile = targetTile;
            isMoving = true;
            PlayAnimation(AnimationType.Walk);
            HasMovedThisTurn = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unlike TryStartMoving, a push always sets the target and isMoving, even on a halted or
    /// paralyzed unit; only the walk animation depends on CanMove(true).
    /// </summary>
    public void PushTo(Tile targetTile)
    {
        this.targetTile = targetTile;
        isMoving = true;
        HasMovedThisTurn = true;
        if (CanMove(true))
        {
            PlayAnimation(AnimationType.Walk);
        }
    }

    /// <summary>
    /// The predicted amount is taken off futureDamage even when the unit cannot be damaged; real
    /// damage is clamped, so 3 points on 2 HP leaves 0.
    /// </summary>
    public void Damage(int points, bool predictedDamage = false)
    {
        if (predictedDamage) {
            futureDamage = Mathf.Max(0, futureDamage - points);
        }
        if (CanBeDamaged()) {
            hitPoints = Mathf.Max(0, (hitPoints - points));
            UpdateHPDots();
        }
    }

    public bool WillUnitDie(int fromDamagePoints)
    {
        // Always false for an invulnerable or already dead unit; with 3 HP, 3 points returns true
        // and 2 returns false.
        if (CanBeDamaged()) {
            if (hitPoints - fromDamagePoints <= 0)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Heal neither checks whether the unit is alive nor caps HP at startHP.
    /// </summary>
    public void Heal(int points)
    {
        hasBeenHealed = true;
        hitPoints += points;
        UpdateHPDots();
    }

    public void CreateHPBar()
    {
        //create the HP bar and add all the blue dots
        myUnitHPBar = (GameObject)Instantiate(Resources.Load("Prefabs/unitHP"), transform.position, Quaternion.identity);
        // Child names must parse as integers, one per dot; dots above startHP get the blue
        // material, and UpdateHPDots then settles each dot's final state.
        foreach(Transform child in myUnitHPBar.transform) {
            int childName = Int32.Parse(child.transform.name);
            if (childName <= hitPoints || childName <= startHP) {
                child.gameObject.SetActive(true);
            }
            if (childName > startHP) {
                child.gameObject.renderer.material = blueDotMaterial;
            }
        }
        UpdateHPDots();
    }

    public void RefreshHPBarScale()
    {
        myUnitHPBar.transform.parent = transform;
        // Divides by the unit's own scale so the bar keeps a fixed size: a unit scale of 10 gives
        // 0.5 on x and y, while z uses the y scale divided by 30.
        myUnitHPBar.transform.localScale = new Vector3((0.5f) / (transform.localScale.x / 10), (0.5f) / (transform.localScale.y / 10), (0.5f) / (transform.localScale.y / 30));
        if (!playerUnit) {
            // Enemy bars are mirrored on x.
            myUnitHPBar.transform.localScale = new Vector3(-myUnitHPBar.transform.localScale.x, myUnitHPBar.transform.localScale.y, myUnitHPBar.transform.localScale.z);
        }
    }

    /// <summary>
    /// Each dot falls into one of four cases: above both values it is hidden, above HP but within
    /// startHP it is black, within both it is green, and within HP but above startHP it is blue.
    /// With startHP 3 and hitPoints 4, dots 1 to 3 are green, 4 is blue and 5 and up are hidden.
    /// </summary>
    public void UpdateHPDots()
    {
        // The bar is detached while its dots are changed and attached to the unit again at the
        // end.
        myUnitHPBar.transform.parent = null;
        foreach (Transform child in myUnitHPBar.transform) {
            int childName = Int32.Parse(child.transform.name);
            if (childName > hitPoints) {
                //this dot represents current max HP - it is blue or disabled
                if (childName > startHP) {
                    child.gameObject.SetActive(false);
                } else {
                    child.gameObject.renderer.material = blackDotMaterial;
                }
            }
            else {
                //this dot can still be either blue or green
                if (childName > startHP) {
                    //this dot is blue
                    child.gameObject.SetActive(true);
                    child.gameObject.renderer.material = blueDotMaterial;
                }
                else {
                    child.gameObject.renderer.material = greenDotMaterial;
                }
            }
        }
        myUnitHPBar.transform.parent = transform;
    }

    public void Destroy()
    {
        // This overload takes no argument and removes the whole unit GameObject through
        // Object.Destroy.
        Destroy(transform.gameObject);
    }

    public Vector2 ScreenPosition()
    {
        Vector3 WorldPosition = Camera.main.WorldToScreenPoint(transform.position);
        // The depth part of the screen point is dropped.
        return new Vector2(WorldPosition.x, WorldPosition.y);
    }

    public void ShowAsSelectable(bool enabled)
    {
        selectable = enabled;
        // Turning selection off stops the pulse in Update and sets the alpha to a fixed 0.5.
        if (!selectable) {
            Color color = pawn.renderer.material.GetColor("_TintColor");
            color.a = 0.5f;
            pawn.renderer.material.SetColor("_TintColor", color);
        }
    }

    public void ShowAsSelected(bool enabled)
    {
        // One fixed tint marks the selected state; otherwise the three player types share one tint
        // and every other type gets another.
        if (enabled) {
            pawn.renderer.material.SetColor("_TintColor", new Color(0.12156863f, 0.54509807f, 0.12156863f, 0.5019608f));
        }
        else if (type == Type.Archer || type == Type.Cavalry || type == Type.Swordsman) {
            pawn.renderer.material.SetColor("_TintColor", new Color(0.20784314f, 0.42352942f, 0.36078432f, 0.5019608f));
        }
        else {
            pawn.renderer.material.SetColor("_TintColor", new Color(0.47843137f, 0.23137255f, 0.23137255f, 0.5019608f));
        }
    }
    #endregion

    public void PlayAnimation(AnimationType aniType)
    {
        switch (aniType)
        {
            case AnimationType.Idle:
                StartIdle();
                break;
            case AnimationType.Attack:
                StartCoroutine(PlayOneShot("Attack"));
                StartCoroutine(EnableWeaponTrail(true));
                break;
            case AnimationType.Melee:
                StartCoroutine(PlayOneShot("Melee"));
                break;
            case AnimationType.Die:
                StartCoroutine(PlayOneShot("Dead"));
                break;
            case AnimationType.Walk:
                // walkSoundLastPlayed is static, so when several units start walking in the same
                // frame, only one step sound plays.
                if (Time.frameCount != walkSoundLastPlayed) {
                    string soundName = playerUnit ? "Man Walk Short" : "Monster Walk Short";
                    walkSoundLastPlayed = Time.frameCount;
                    SoundManager.Instance().PlayDelayedSoundClip(soundName, false, 0);
                }
                // Walk and Idle are switched through the Speed float, 1 and 0, while Attack, Melee
                // and Die use one-shot bool pulses.
                mesh.GetComponent<Animator>().SetFloat("Speed", 1);
                break;
        }
    }

    public IEnumerator EnableWeaponTrail(bool state)
    {
        yield return new WaitForSeconds(0.3f);
        // Each trail that is started launches its own AutoStopTrail.
        if (WeaponTrails.Count > 0) {
            foreach (GameObject trail in WeaponTrails)
            {
                if (state == true)
                {
                    trail.SetActive(true);
                    trail.particleSystem.Play();
                    StartCoroutine(AutoStopTrail());
                }
                else
                {
                    trail.particleSystem.Stop();
                }
            }
        }
    }


    /// <summary>
    /// Waits 0.1 seconds, then one frame at a time until the Animator leaves Base.Attack; the stop
    /// call waits another 0.3 seconds inside EnableWeaponTrail.
    /// </summary>
    private IEnumerator AutoStopTrail()
    {
        yield return new WaitForSeconds(.1f);
        do
        {
            yield return null;
        } while (IsAttacking());

        StartCoroutine(EnableWeaponTrail(false));
    }

    public IEnumerator ShootArrow(float waitTime, Vector3 target, Vector3 startPosition = new Vector3(), float speed = 3.0f)
    {
        yield return new WaitForSeconds(waitTime);

        // Start and end are both forced to z -350, so the straight path is flat and the arc comes
        // only from the z offset below.
        target.z = -350;

        //spawn the arrow at the archer's position, shift it back and a bit up
        Vector3 arrowStartPos = startPosition == new Vector3() ? new Vector3(transform.position.x, transform.position.y, -350) : startPosition;

        // The start is shifted 40 toward the target's side on x, and on y by 100 when level, 50
        // when the target is lower and 110 when higher.
        float xOffset = 40;
        if (target.x < arrowStartPos.x)
            xOffset = -xOffset;

        float yOffset = 100;
        if (target.y < arrowStartPos.y)
        {
            yOffset = 50;
        }
        else if (target.y > arrowStartPos.y)
        {
            yOffset = 110;
        }

        //instantiate the arrow prefab
        string path = "Prefabs/CombatState/ArrowArcher";
        if (type == Type.Monster_Archer) {
            path = "Prefabs/CombatState/ArrowArcher2";
        }
        
        arrowStartPos = new Vector3(arrowStartPos.x + xOffset, arrowStartPos.y + yOffset, -350);
        GameObject arrow = (GameObject)Instantiate(Resources.Load(path), arrowStartPos, Quaternion.identity);
        arrow.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
        arrow.transform.name = "arrow";

        //calculate the left-right angle for the arrow
        Vector3 direction = target - arrow.transform.position;
        // distance is measured after the offsets are applied and feeds the slope of the arc.
        float distance = direction.magnitude;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

        //these control the arc of the arrow. play with them to make it your way
        float counter = 0;
        float startArcParameter = -0.5f;
        float HEIGHT_FACTOR = 100f;
        float startHeight = HEIGHT_FACTOR * (-startArcParameter * startArcParameter);

        do
        {
            // With the default speed of 3, counter goes from 0 to 1 in about a third of a second,
            // and clamping it lands the arrow exactly on the target.
            counter += Time.deltaTime * speed;
            if (counter > 1)
                counter = 1;

            //nextPosBase is used as middle point for rotating to camera's vision
            Vector3 nextPosBase = Vector3.Lerp(arrowStartPos, target, counter);
            Vector3 nextPos = nextPosBase;

            //controlling the arrow's arc
            float arcParameter = startArcParameter + counter * 2 * -startArcParameter;
            // arcParameter runs from -0.5 to 0.5 and startHeight is -25, so the z shift is 0 at
            // both ends and 25 at the midpoint, where z drops by 25.
            nextPos.z -= HEIGHT_FACTOR * (-arcParameter * arcParameter) - startHeight;

            //calculate the up-down angle for the arrow to point where it's going
            float arrowGravityAngle = Mathf.Atan(2 * HEIGHT_FACTOR / distance * arcParameter) * Mathf.Rad2Deg;

            //create the rotations for all factors
            Quaternion arcRotation = Quaternion.Euler(new Vector3(0, -arrowGravityAngle, 0));
            Quaternion relativeLocationsRotation = Quaternion.Euler(new Vector3(0, 0, angle));
            Quaternion cameraRotation = Quaternion.Euler(new Vector3(45, 0, 0));

            //apply rotations. note the multiplication order, it actually matters
            //1. transform nextPos so the full trip over the middle point is rotated
            //2. compose all rotations into a rotation
            //3. apply rotation (which also rotates along X axis)
            //4. move the arrow where its supposed to be


            //1.
            nextPos = (cameraRotation * (nextPos - nextPosBase)) + nextPosBase;

            //2. and 3.
            arrow.transform.localRotation = (relativeLocationsRotation * arcRotation) * cameraRotation;

            //4.
            arrow.transform.position = nextPos;

            yield return null;
        } while (counter < 1);


        // The prefab needs at least two children: the first holds the particle system that is
        // stopped and the second the renderer that is hidden; the object is removed a second
        // later.
        arrow.transform.GetChild(0).particleSystem.Stop();
        arrow.transform.GetChild(1).renderer.enabled = false;
        Destroy(arrow, 1);
    }

    /// <summary>
    /// Hashes of full state paths on the Base layer, compared with the current state of layer 0.
    /// </summary>
    private static int attackState = Animator.StringToHash("Base.Attack");
    private static int DieState = Animator.StringToHash("Base.Die");
    public bool IsAttacking()
    {
        return mesh.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).nameHash == attackState;
    }
    public bool IsDying()
    {
        return mesh.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).nameHash == DieState;
    }




    /// <summary>
    /// Compares type, HP and the three status values only; position, startHP and the halt flag are
    /// not part of the match.
    /// </summary>
    public bool IsSimilarUnit(Unit otherUnit)
    {
        return type == otherUnit.type
               && hitPoints == otherUnit.hitPoints
               && isInvulnerable == otherUnit.isInvulnerable
               && paralyzedForTurns == otherUnit.paralyzedForTurns
               && hasBeenHealed == otherUnit.hasBeenHealed;
    }

    /// <summary>
    /// Reads the unit passed in, not this one. Half the attack grid width, with integer division,
    /// sets the reach: a 3x3 grid gives 1, so a player unit counts from x 9 and an enemy up to x 1,
    /// while a 5x5 grid gives 2, so x 8 and x 2.
    /// </summary>
    public bool HasReachedEndZone(Unit unit)
    {
        if (unit.playerUnit)
        {
            if ((10 - unit.currentTile.tileArrayCoordinates.x) <= (unit.attackArea.GetLength(0) / 2))
            {
                return true;
            }
        }

        if (!unit.playerUnit)
        {
            if (unit.currentTile.tileArrayCoordinates.x <= (unit.attackArea.GetLength(0) / 2))
            {
                return true;
            }
        }
        return false;
    }
   
    ///animations
    private void StartIdle()
    {
        mesh.GetComponent<Animator>().SetFloat("Speed", 0);
    }

    private static int walkSoundLastPlayed = -1;

    /// <summary>
    /// Sets the bool for a single frame after a 0.1 second delay, so the Animator's transition has
    /// to pick it up on that frame.
    /// </summary>
    private IEnumerator PlayOneShot(string paramName)
    {
        yield return new WaitForSeconds(.1f);
        mesh.GetComponent<Animator>().SetBool(paramName, true);
        yield return null;
        mesh.GetComponent<Animator>().SetBool(paramName, false);
    }

    /// <summary>
    /// coordinates is in grid coordinates, compared with currentTile.tileArrayCoordinates;
    /// isRotating stays true until the turn ends.
    /// </summary>
    public IEnumerator RotateToTarget(Vector3 coordinates)
    {
        isRotating = true;

        Vector3 targetEulerAngles = new Vector3(0f, 0f, 0f);
        // The checks are independent and at most one matches; for the three player types, a target
        // with a larger x on the same row has no branch, so it leaves the zero rotation.
        if (type == Type.Archer || type == Type.Cavalry || type == Type.Swordsman) {
            if (coordinates.x == currentTile.tileArrayCoordinates.x)
            {
                if (coordinates.y > currentTile.tileArrayCoordinates.y)
                {
                    targetEulerAngles = new Vector3(44.0f, 318.0f, 58.0f);
                }
            }

            if (coordinates.x > currentTile.tileArrayCoordinates.x)
            {
                if (coordinates.y > currentTile.tileArrayCoordinates.y)
                {
                    targetEulerAngles = new Vector3(0.7f, 335.0f, 43.0f);
                }
            }

            if (coordinates.x < currentTile.tileArrayCoordinates.x)
            {
                if (coordinates.y > currentTile.tileArrayCoordinates.y)
                {
                    targetEulerAngles = new Vector3(71.0f, 308.0f, 98.0f);
                }
            }

            if (coordinates.x < currentTile.tileArrayCoordinates.x)
            {
                if (coordinates.y == currentTile.tileArrayCoordinates.y)
                {
                    targetEulerAngles = new Vector3(56.0f, 38.0f, 226.0f);
                }
            }

            if (coordinates.x == currentTile.tileArrayCoordinates.x)
            {
                if (coordinates.y < currentTile.tileArrayCoordinates.y)
                {
                    targetEulerAngles = new Vector3(359.8f, 28.8f, 296.0f);
                }
            }

            if (coordinates.x > currentTile.tileArrayCoordinates.x)
            {
                if (coordinates.y < currentTile.tileArrayCoordinates.y)
                {
                    targetEulerAngles = new Vector3(2.4f, 16.0f, 318.0f);
                }
            }

            if (coordinates.x < currentTile.tileArrayCoordinates.x)
            {
                if (coordinates.y < currentTile.tileArrayCoordinates.y)
                {
                    targetEulerAngles = new Vector3(20, 48, 281);
                }
            }

            if (coordinates.x == currentTile.tileArrayCoordinates.x)
            {
                if (coordinates.y == currentTile.tileArrayCoordinates.y)
                {
                    targetEulerAngles = new Vector3(24, 0, 0);
                }
            }
        }
        else {
            targetEulerAngles = new Vector3(0.0f, -90.0f, -270.0f);
            if (coordinates.x == currentTile.tileArrayCoordinates.x) {
                if (coordinates.y > currentTile.tileArrayCoordinates.y) {
                    targetEulerAngles = new Vector3(16, 266, 164);
                }
            }

            if (coordinates.x > currentTile.tileArrayCoordinates.x) {
                if (coordinates.y > currentTile.tileArrayCoordinates.y) {
                    targetEulerAngles = new Vector3(346, 222, 171);
                }
            }

            if (coordinates.x < currentTile.tileArrayCoordinates.x) {
                if (coordinates.y > currentTile.tileArrayCoordinates.y) {
                    targetEulerAngles = new Vector3(45, 306, 161);
                }
            }

            if (coordinates.x < currentTile.tileArrayCoordinates.x) {
                if (coordinates.y == currentTile.tileArrayCoordinates.y) {
                    targetEulerAngles = new Vector3(90, 180, 0);
                }
            }

            if (coordinates.x > currentTile.tileArrayCoordinates.x) {
                if (coordinates.y == currentTile.tileArrayCoordinates.y) {
                    targetEulerAngles = new Vector3(327, 157, 207);
                }
            }

            if (coordinates.x == currentTile.tileArrayCoordinates.x) {
                if (coordinates.y < currentTile.tileArrayCoordinates.y) {
                    targetEulerAngles = new Vector3(7, 101, 234);
                }
            }

            if (coordinates.x > currentTile.tileArrayCoordinates.x) {
                if (coordinates.y < currentTile.tileArrayCoordinates.y) {
                    targetEulerAngles = new Vector3(335, 127, 219);
                }
            }

            if (coordinates.x < currentTile.tileArrayCoordinates.x) {
                if (coordinates.y < currentTile.tileArrayCoordinates.y) {
                    targetEulerAngles = new Vector3(51, 87, 254);
                }
            }

            if (coordinates.x == currentTile.tileArrayCoordinates.x) {
                if (coordinates.y == currentTile.tileArrayCoordinates.y) {
                    targetEulerAngles = new Vector3(54, 302, 124);
                }
            }
        }

        // Each frame slerps from the current rotation toward the target with counter growing 3 per
        // second, so the turn ends after about a third of a second, and the last frame, with
        // counter at 1 or more, reaches the target exactly.
        float counter = 0;
        do
        {
            counter += Time.deltaTime*3;
            if (parentMesh != null)
            {
                parentMesh.transform.localRotation = Quaternion.Slerp(parentMesh.transform.localRotation, Quaternion.Euler(targetEulerAngles), counter);
            }
            yield return null;
        } while (counter < 1.0f);

        isRotating = false;

    }
}
