/*
 * Represents one map cell: its terrain type, exploration and desolation state, and the city, nest,
 * ruin, unit and structure on it, from which it derives food, material and gem yields.
 * ChangeToType is the central refresh: it reloads materials and toggles the five child layers from
 * the current state, so Discover, AdvanceLand, the nest methods and the loaders set fields first
 * and then call it. Each turn AdvanceLand flips desolation or starts the forest-to-plains
 * coroutine, while remainingTurns drives the anticipated-desolation overlay and its alpha. Two
 * string formats restore a tile, and SaveVariablesToStringBuilder writes the compact one that
 * SetVariablesFromString reads back.
 */
using UnityEngine;
using System.Collections;
using System;
using Random = UnityEngine.Random;

/// <summary>
/// MonoBehaviour on the tile's root object; layer1 to layer5 are child objects whose renderers,
/// materials, scales and rotations this class switches directly.
/// </summary>
public class Tile : MonoBehaviour {

    /// <summary>
    /// Last fog material applied by ChangeFog; it starts as Initial and is written only there.
    /// </summary>
    public TuningParameters.FOG_MATERIALS fogMaterial = TuningParameters.FOG_MATERIALS.Initial;    
    public City cityOnThisTile;
    public int sectorIndex = -1;

    /// <summary>
    /// Row and column offsets of the eight neighbours, paired by index and ordered clockwise from
    /// the (-1,-1) corner. Even indexes are diagonal corners and odd indexes share an edge with
    /// this tile; CreateMapEdges adds them to the tile's array coordinates.
    /// </summary>
    public static readonly int[] clockwiseRows = new int[] { -1, 0, 1, 1, 1, 0, -1, -1 };
    public static readonly int[] clockwiseCols = new int[] { -1, -1, -1, 0, 1, 1, 1, 0 };
    
    // index proceeds clockwise around the tile
    private static bool[] exploredTilesAround = new bool[8];

    public TuningParameters.Type currentType { get; set; }

    /// <summary>
    /// Decides which half of ChangeToType runs, and UpdateAboveFogLayer and UpdateDesolationAlpha
    /// read it too, so it has to be set before ChangeToType is called, as Discover does.
    /// </summary>
    public bool explored { get; set; }

    public Structure structure { get; set; }

    public bool selectable { get; set; }

    public Ruin ruinOnThisTile;
    /// <summary>
    /// True only for a tile that is not yet desolate and is close to turning: gems at two or fewer
    /// remaining turns, water and forest never, and every other type (plains, mountains,
    /// battlefield) at nine or fewer. A mountain with remainingTurns 9 anticipates, one with 10
    /// does not. ChangeToType uses it to pick the anticipated overlay and UpdateDesolationAlpha to
    /// fade it in.
    /// </summary>
    public bool anticipateDesolation { get
        {
            if(desolate) return false;
            switch(currentType)
            {
                case TuningParameters.Type.Gems:
                    return remainingTurns <= 2;
                case TuningParameters.Type.Water:
                    return false;
                case TuningParameters.Type.Forest:
                    return false;
                default:
                    return remainingTurns <= 9;
            }            
        }
    }

    private bool desolateValue = false;
    /// <summary>
    /// The setter acts only on a real change, so assigning the current value again does not make
    /// the city whose work range holds this tile refresh its towers.
    /// </summary>
    public bool desolate { get
        {
            return desolateValue;
        }
        set
        {
            if(desolateValue != value)
            {
                desolateValue = value;
                if(inCityWorkRange != null)
                    inCityWorkRange.UpdateTowersAround();
            }           
        }
    }

    /// <summary>
    /// A tile counts as worked when it lies in some city's work range, is not water, has no ruin,
    /// and is either not desolate or holds the player's own city.
    /// </summary>
    public bool beingWorked { get
        {
            return (inCityWorkRange != null && (!desolate || hasPlayerCity) &&
                currentType != TuningParameters.Type.Water && ruinOnThisTile == null);
        }
    }

    public bool hasPlayerCity { get
        {
            return cityOnThisTile != null &&
                cityOnThisTile.playerType == City.PlayerType.Player;
        }
    }

    public bool cityTile { get
        {
            return cityOnThisTile != null || monsterNest != null;
        }
    }

    /// <summary>
    /// Extends cityTile, which covers a city or a monster nest, with ruins.
    /// </summary>
    public bool occupied { get
        {
            return cityTile || ruinOnThisTile != null;
        }
    }

    /// <summary>
    /// Checked in priority order: a ruin yields nothing, the player's own city tile yields 2 (1
    /// when desolate) whatever its terrain, any other desolate tile yields 0, and only then does
    /// terrain decide: plains 2, forest 5, everything else 0.
    /// </summary>
    public int food { get
        {
            if(ruinOnThisTile != null)
                return 0;
            if(cityOnThisTile != null && cityOnThisTile.playerType == City.PlayerType.Player)
            {
                if(desolate)
                    return 1;
                else
                    return 2;
            }
            if(desolate)
                return 0;

            switch (currentType)
            {
                case TuningParameters.Type.Plains:
                    return 2;
                case TuningParameters.Type.Forest:
                    return 5;
                case TuningParameters.Type.Mountains:
                    return 0;
            }
            return 0;
        } 
    }

    /// <summary>
    /// Same priority order as food, but the player's city tile yields 0 either way. For other
    /// non-desolate tiles a structure's MaterialYield is added to the terrain base, so plains with
    /// a structure yielding 2 give 3, forest and mountains give only the structure's share, and
    /// water, gems and battlefield return 0 even with a structure.
    /// </summary>
    public int material { get
        {
            if(ruinOnThisTile != null)
                return 0;
            if(cityOnThisTile != null && cityOnThisTile.playerType == City.PlayerType.Player)
            {
                if(desolate)
                    return 0;
                else
                    return 0;
            }
            if(desolate)
                return 0;

            int b = structure != null ? structure.MaterialYield : 0;
            switch (currentType)
            {
                case TuningParameters.Type.Plains:
                    return 1 + b;
                case TuningParameters.Type.Forest:
                    return 0 + b;
                case TuningParameters.Type.Mountains:
                    return 0 + b;
            }
            return 0;
        }
    }

    /// <summary>
    /// A gem tile yields one gem only once its structure has finished building, meaning
    /// ConstructionTurns at or below zero; unlike food and material this ignores ruins and
    /// desolation.
    /// </summary>
    public int gems { get
        {
            if(currentType == TuningParameters.Type.Gems)
            {
                if(structure != null && structure.ConstructionTurns <= 0)
                    return 1;
                else
                    return 0;
            }
            return 0;
        }
    }

    /// <summary>
    /// Turns left before the tile changes. SetInitialTurnsRemaining seeds it from the type,
    /// anticipateDesolation and UpdateDesolationAlpha read it, and the compact save stores it in a
    /// two-character field.
    /// </summary>
    public int remainingTurns { get; set; }
    public int startingRemainingTurns { get; set; }

    /// <summary>
    /// Index cast to several desolation material enums in ChangeToType; the compact save packs it
    /// as a base-3 digit, so only values 0 to 2 come back unchanged.
    /// </summary>
    public int desolateTexture { get; set; }

    /// <summary>
    /// Y rotation in degrees applied to worked-tile, battlefield and desolation overlays;
    /// SetRotationAndTileTextureForTile picks it from 0 to 359.
    /// </summary>
    public int rotation { get; set; }

    /// <summary>
    /// When false, ChangeToType hides both forest layers on a forest tile; ChangeToType itself sets
    /// it true on every tile without a city.
    /// </summary>
    public bool forestTextureActive { get; set; }

    /// <summary>
    /// x and y are the tile's indexes into the map array used by CreateMapEdges; z is not read by
    /// this class.
    /// </summary>
    public Vector3 tileArrayCoordinates { get; set; }

    /// <summary>
    /// Variant index cast to several material enums. The compact save packs it as a base-3 digit,
    /// so values 0 to 2 survive, and battlefield decals overwrite it with 0 or 1.
    /// </summary>
    public int textureId { get; set; }

    /// <summary>
    /// By their use here: layer1 lower terrain, layer2 upper terrain or worked overlay, layer3
    /// desolation, unexplorable or battlefield specular overlay, layer4 fog edge, cloud or
    /// desolation specular, layer5 the marker drawn above fog.
    /// </summary>
    public GameObject layer1, layer2, layer3, layer4, layer5;

    public bool attachedToCity { get{ return inCityWorkRange != null; } }

    /// <summary>
    /// City whose work range includes this tile, or null; it gates beingWorked and attachedToCity
    /// and receives UpdateTowersAround when desolation changes.
    /// </summary>
    public City inCityWorkRange { get; set; }

    private MonsterNest monsterNestValue;
    /// <summary>
    /// Setting a nest always refreshes layer5, because an unexplored nest tile may show its marker
    /// above the fog.
    /// </summary>
    public MonsterNest monsterNest {
        get
        {
            return monsterNestValue;
        }
        set
        {
            monsterNestValue = value;
            UpdateAboveFogLayer();
        }
    }

    public Unit unitOnThisTile;

    private bool showMonsterNestAboveFogValue;
    /// <summary>
    /// Only a change refreshes layer5; the flag matters only while the tile is unexplored and has a
    /// nest.
    /// </summary>
    public bool showMonsterNestAboveFog {
        get
        {
            return showMonsterNestAboveFogValue;
        }
        set
        {
            if(showMonsterNestAboveFogValue != value)
            {
                showMonsterNestAboveFogValue = value;
                UpdateAboveFogLayer();
            }
        }
    }

    /// <summary>
    /// Set by EnableCloud and cleared by ChangeToType; MoveCloudsAround drifts layer4 only while it
    /// is true.
    /// </summary>
    public bool cloudsAreMoving;
    /// <summary>
    /// Mirrors the state passed to the last SetHighlighted call.
    /// </summary>
    public bool highlighted;

    /// <summary>
    /// Per-tile speed multiplier from 0.7 to 1.5 chosen by EnableCloud, so neighbouring clouds
    /// drift at different speeds.
    /// </summary>
    private float uniqueCloudMovementFactor;

    /// <summary>
    /// Indicator object created by SetHighlighted(true) and destroyed by SetHighlighted(false).
    /// </summary>
    private GameObject highlightIndicator;

    /// <summary>
    /// Shows on layer3 and layer4 the frame of a 2 by 2, four-frame sheet that matches the current
    /// time at 3 frames per second. Each call picks one frame, so the nest animates only while this
    /// is called repeatedly.
    /// </summary>
    public void UpdateNestAnimation()
    {
        SetSpriteAnimation(2, 2, 0, 0, 4, 3);
    }

    /// <summary>
    /// Clears desolation before rebuilding as plains so ChangeToType takes the healthy path, then
    /// resets layer3 and layer4 to full texture scale, undoing the half-sheet scale
    /// SetSpriteAnimation sets.
    /// </summary>
    public void StopNestAnimation(Tile[,] mapTiles)
    {
        desolate = false;
        ChangeToType(TuningParameters.Type.Plains, mapTiles);
        layer3.renderer.material.SetTextureScale("_MainTex", Vector2.one);
        layer4.renderer.material.SetTextureScale("_MainTex", Vector2.one);
    }

    /// <summary>
    /// Rebuilds every visual layer from the current state, so it must run after explored, desolate,
    /// remainingTurns or the city range change. It resets layer4 and the base material, seeds the
    /// turn counters when unset, refreshes the above-fog marker, then branches: unexplored tiles
    /// get fog edges or the unexplorable overlay, explored ones the desolation overlay or per-type
    /// terrain. Finally it rotates the desolation overlays, sets the nest frame and applies the
    /// anticipation alpha. Many branches draw random textures, so repeated calls can change the
    /// look.
    /// </summary>
    public void ChangeToType(TuningParameters.Type newType, Tile[,] mapTiles)
    {
        if(cityOnThisTile == null)
        {
            // A city tile keeps its previous forest flag; every other tile has forest textures
            // re-enabled here.
            forestTextureActive = true;
        }
        layer4.renderer.enabled = false;
        // Moves layer4 back from the raised height EnableCloud uses (31) to local height 16, and
        // cloudsAreMoving is cleared below, so a former cloud stops drifting.
        layer4.transform.localPosition = new Vector3(0f, 16f, 0f);
        currentType = newType;
        if(currentType != TuningParameters.Type.Water)
            transform.gameObject.renderer.material = (Material)Resources.Load("materials/Grass/BigMaterial");
        else
            transform.gameObject.renderer.material = (Material)Resources.Load("materials/Map/" + TuningParameters.GetRandomEnum<TuningParameters.MATERIALS_FOR_WATER>());
        cloudsAreMoving = false;

        // Seeds counters only when both are unset and the tile is not desolate, so tiles restored
        // from a save or prepared by ForestDisappearEffect keep their counts.
        SetInitialTurnsRemaining();

        // Needs currentType and explored already set, since the gem fog marker depends on both.
        UpdateAboveFogLayer();

        if(!explored)
        {
            layer3.transform.localRotation = Quaternion.identity;
            layer4.transform.localRotation = Quaternion.identity;
            // Selectable unexplored tiles show fog edges shaped by their explored neighbours and
            // get beaches, with the desolation layer hidden and the root back on Unity layer 0.
            if(selectable)
            {
                CreateMapEdges(mapTiles);
                Scene.CreateBeaches(mapTiles, this);
                layer3.renderer.enabled = false;
                gameObject.layer = 0;
            }
            else
            {
                //unexplorable
                layer3.transform.renderer.enabled = true;
                // Unexplorable tiles get a full-size overlay that hides the terrain layers; the
                // overlay, layer4 and the root move to Unity layer 9.
                layer3.renderer.material = (Material)Resources.Load("materials/Map/unexplorable");
                layer3.transform.localScale = new Vector3(1f, 1f, 1f);
                layer1.renderer.enabled = false;
                layer2.transform.renderer.enabled = false;
                
                // When the above-fog marker on layer5 is showing, no cloud is drawn over it.
                // Otherwise, on High quality, two independent 28 in 100 rolls must both pass,
                // about a 7.8 percent chance, to place a cloud.
                if(layer5.renderer.enabled)
                {
                    layer4.renderer.enabled = false;
                }
                else if((Quality.LEVEL == Quality.QualityType.High) && Random.Range(0, 100) < 28 && Random.Range(0,100) < 28)
                {
                    EnableCloud();
                }
                else 
                {
                    layer4.renderer.enabled = false;
                }
                layer3.gameObject.layer = 9;
                layer4.gameObject.layer = 9;
                gameObject.layer = 9;
            }
        }
        else
        {            
            // Explored tiles scale all four layers by 1.5 in x and z, hide the above-fog marker
            // and return to Unity layer 0.
            layer1.transform.localScale = new Vector3(1.5f, 1f, 1.5f);
            layer2.transform.localScale = new Vector3(1.5f, 1f, 1.5f);
            layer3.transform.localScale = new Vector3(1.5f, 1f, 1.5f);
            layer4.transform.localScale = new Vector3(1.5f, 1f, 1.5f);
            layer5.renderer.enabled = false;
            layer3.gameObject.layer = 0;
            layer4.gameObject.layer = 0;
            gameObject.layer = 0;
            // A desolate tile outside any city's range uses the plain desolation overlay on layer3
            // and its specular counterpart on layer4, both indexed by the same desolateTexture.
            if(desolate && !attachedToCity)
            {
                layer3.transform.renderer.enabled = true;
                layer3.renderer.material = (Material)Resources.Load("materials/Desolation/" + (TuningParameters.MATERIALS_FOR_DESOLATION)desolateTexture);
                layer4.transform.renderer.enabled = true;
                layer4.renderer.material = (Material)Resources.Load("materials/Desolation/" + (TuningParameters.MATERIALS_FOR_DESOLATION_SPECULAR)desolateTexture);
                
                //hack for faster color cycle
                if(((gameObject.GetComponent("ColorCycle") as ColorCycle)) == null  && (Quality.LEVEL == Quality.QualityType.High))
                {
                    // On High quality a ColorCycle component is added to layer4, but only when the
                    // tile's root object has none.
                    layer4.gameObject.AddComponent("ColorCycle");
                }
                                
            }
            else
            {
                // Not desolate, or desolate inside a city's range: the desolation overlay starts
                // hidden and each terrain case re-enables it when needed.
                layer3.transform.renderer.enabled = false;
                switch (newType)
                {
                    case TuningParameters.Type.Plains:
                        // Healthy plains move to z -1 with random lower grass, then get either the
                        // worked-tile overlay chosen by textureId and turned by rotation or, on 50
                        // of the 99 possible rolls, a random upper grass layer.
                        if(!anticipateDesolation && !desolate)
                        {
                            //Base terrain is plains
                            transform.gameObject.transform.position = new Vector3(transform.position.x, transform.position.y, -1f);
                            layer1.transform.renderer.enabled = true;
                            layer1.renderer.material = (Material)Resources.Load("materials/Grass/" + TuningParameters.GetRandomEnum<TuningParameters.MATERIALS_FOR_LOWER_PLAINS>());

                            if(beingWorked)
                            {
                                layer2.transform.transform.renderer.enabled = true;
                                layer2.transform.renderer.material = (Material)Resources.Load("Materials/Grass/" + (TuningParameters.MATERIALS_FOR_PLAINS_WORKED_TILE)textureId);
                                layer2.transform.transform.localRotation = Quaternion.Euler(0, rotation, 0);
                            }
                            else if(Random.Range(1, 100) <= 50)
                            {
                                layer2.transform.transform.renderer.enabled = true;
                                layer2.transform.renderer.material = (Material)Resources.Load("Materials/Grass/" + TuningParameters.GetRandomEnum<TuningParameters.MATERIALS_FOR_UPPER_PLAINS>());
                            }
                            else
                            {
                                layer2.transform.transform.renderer.enabled = false;
                            }
                        }
                        else if(attachedToCity && desolate)
                        {
                            // Desolate plains inside a city's range get upper grass plus the
                            // city-area desolation overlay on layer3.
                            if(desolate)
                            {
                                layer2.transform.transform.renderer.enabled = true;
                                layer2.transform.renderer.material = (Material)Resources.Load("Materials/Grass/" + TuningParameters.GetRandomEnum<TuningParameters.MATERIALS_FOR_UPPER_PLAINS>());
                            }

                            layer3.transform.renderer.enabled = true;
                            layer3.renderer.material = (Material)Resources.Load("materials/Desolation/" + (TuningParameters.MATERIALS_FOR_CITY_AREA_DESOLATION)desolateTexture);
                        }
                        else if(cityOnThisTile == null && anticipateDesolation)
                        {
                            // Plains without a city that are about to turn get the
                            // anticipated-desolation overlay, whose alpha UpdateDesolationAlpha
                            // raises as remainingTurns falls; a worked tile keeps its worked
                            // overlay beneath it.
                            if(desolate)
                            {
                                layer2.transform.transform.renderer.enabled = true;
                                layer2.transform.renderer.material = (Material)Resources.Load("Materials/Grass/" + TuningParameters.GetRandomEnum<TuningParameters.MATERIALS_FOR_UPPER_PLAINS>());
                            }
                            else if(beingWorked)
                            {
                                layer2.transform.transform.renderer.enabled = true;
                                layer2.transform.renderer.material = (Material)Resources.Load("Materials/Grass/" + (TuningParameters.MATERIALS_FOR_PLAINS_WORKED_TILE)textureId);
                                layer2.transform.transform.localRotation = Quaternion.Euler(0, rotation, 0);
                            }
                            else if(anticipateDesolation && !beingWorked)
                            {
                                layer2.transform.transform.renderer.enabled = false;
                            }

                            layer3.transform.renderer.enabled = true;
                            layer3.renderer.material = (Material)Resources.Load("materials/Desolation/" + (TuningParameters.MATERIALS_FOR_ANTICIPATED_DESOLATION)desolateTexture);
                        }
                        break;
                    case TuningParameters.Type.Forest:
                        // Forests sit at z -2. A worked forest swaps its lower texture for the
                        // worked variant and hides the upper layer; an unworked one uses the lower
                        // variant and adds a random upper layer on 50 of 99 rolls.
                        transform.gameObject.transform.position = new Vector3(transform.position.x, transform.position.y, -2f);
                        if(forestTextureActive)
                        {
                            layer1.transform.renderer.enabled = true;
                            if(beingWorked)
                            {
                                layer1.renderer.material = (Material)Resources.Load("materials/Forests/" + (TuningParameters.MATERIALS_FOR_FOREST_WORKED_TILE)textureId);
                                layer2.transform.transform.renderer.enabled = false;
                            }
                            else
                            {
                                layer1.renderer.material = (Material)Resources.Load("materials/Forests/" + (TuningParameters.MATERIALS_FOR_LOWER_FORESTS)textureId);
                                if(Random.Range(1, 100) <= 50)
                                {
                                    layer2.transform.transform.renderer.enabled = true;
                                    layer2.renderer.material = (Material)Resources.Load("Materials/Forests/" + TuningParameters.GetRandomEnum<TuningParameters.MATERIALS_FOR_UPPER_FORESTS>());
                                }
                            }
                        }
                        else
                        {
							// With forest textures off, both forest layers are hidden and only the
							// base grass material shows.
							layer1.transform.renderer.enabled = false;
							layer2.transform.transform.renderer.enabled = false;
                        }
                    break;
                    case TuningParameters.Type.Mountains:
                        // Mountains follow the same three cases as plains at z -3 with mountain
                        // textures; an anticipated tile that is worked uses the worked mountain
                        // texture on layer1.
                        if(!anticipateDesolation && !desolate)
                        {
                            //Base terrain is mountains
                            transform.gameObject.transform.position = new Vector3(transform.position.x, transform.position.y, -3f);
                            layer1.transform.renderer.enabled = true;
                            layer1.renderer.material = (Material)Resources.Load("materials/Mountains/" + (TuningParameters.MATERIALS_FOR_LOWER_MOUNTAINS)textureId);

                            if(Random.Range(1, 100) <= 50)
                            {
                            	layer2.transform.transform.renderer.enabled = true;
                                layer2.renderer.material = (Material)Resources.Load("Materials/Mountains/" + TuningParameters.GetRandomEnum<TuningParameters.MATERIALS_FOR_UPPER_MOUNTAINS>());                                
                            }
                        }
                        else if(attachedToCity && desolate)
                        {
                            if(desolate)
                            {
                                layer1.transform.renderer.enabled = true;
                                layer1.renderer.material = (Material)Resources.Load("materials/Mountains/" + (TuningParameters.MATERIALS_FOR_LOWER_MOUNTAINS)textureId);

                                if(Random.Range(1, 100) <= 50)
                                {
                                    layer2.transform.transform.renderer.enabled = true;
                                    layer2.renderer.material = (Material)Resources.Load("Materials/Mountains/" + TuningParameters.GetRandomEnum<TuningParameters.MATERIALS_FOR_UPPER_MOUNTAINS>());
                                }
                            }

                            layer3.transform.renderer.enabled = true;
                            layer3.renderer.material = (Material)Resources.Load("materials/Desolation/" + (TuningParameters.MATERIALS_FOR_CITY_AREA_DESOLATION)desolateTexture);
                        }
                        else if(cityOnThisTile == null && anticipateDesolation)
                        {
                            if(desolate)
                            {
                                layer1.transform.renderer.enabled = true;
                                layer1.renderer.material = (Material)Resources.Load("materials/Mountains/" + (TuningParameters.MATERIALS_FOR_LOWER_MOUNTAINS)textureId);

                                if(Random.Range(1, 100) <= 50)
                                {
                                    layer2.transform.transform.renderer.enabled = true;
                                    layer2.renderer.material = (Material)Resources.Load("Materials/Mountains/" + TuningParameters.GetRandomEnum<TuningParameters.MATERIALS_FOR_UPPER_MOUNTAINS>());
                                }
                            }
                            else if(beingWorked)
                            {
                                layer1.transform.renderer.enabled = true;
                                layer1.renderer.material = (Material)Resources.Load("materials/Mountains/" + (TuningParameters.MATERIALS_FOR_MOUNTAIN_WORKED_TILE)textureId);

                                if(Random.Range(1, 100) <= 50)
                                {
                                    layer2.transform.transform.renderer.enabled = true;
                                    layer2.renderer.material = (Material)Resources.Load("Materials/Mountains/" + TuningParameters.GetRandomEnum<TuningParameters.MATERIALS_FOR_UPPER_MOUNTAINS>());
                                }
                            }
                            else if(anticipateDesolation && !beingWorked)
                            {
                                layer2.transform.transform.renderer.enabled = false;
                            }

                            layer3.transform.renderer.enabled = true;
                            layer3.renderer.material = (Material)Resources.Load("materials/Desolation/" + (TuningParameters.MATERIALS_FOR_ANTICIPATED_DESOLATION)desolateTexture);
                        }
                        break;
                    case TuningParameters.Type.Gems:
                        // Gem tiles mirror the mountain cases with the gem texture variants; their
                        // anticipation window is only two turns.
                        if(!anticipateDesolation && !desolate)
                        {
                            //Base terrain is mountains
                            transform.gameObject.transform.position = new Vector3(transform.position.x, transform.position.y, -3f);
                            layer1.transform.renderer.enabled = true;
                            layer1.renderer.material = (Material)Resources.Load("materials/Mountains/" + (TuningParameters.MATERIALS_FOR_LOWER_MOUNTAINS_GEM)textureId);

                            if(Random.Range(1, 100) <= 50)
                            {
                                layer2.transform.transform.renderer.enabled = true;
                                layer2.renderer.material = (Material)Resources.Load("Materials/Mountains/" + TuningParameters.GetRandomEnum<TuningParameters.MATERIALS_FOR_UPPER_MOUNTAINS_GEM>());                                
                            }
                        }
                        else if(attachedToCity && desolate)
                        {
                            if(desolate)
                            {
                                layer1.transform.renderer.enabled = true;
                                layer1.renderer.material = (Material)Resources.Load("materials/Mountains/" + (TuningParameters.MATERIALS_FOR_LOWER_MOUNTAINS_GEM)textureId);

                                if(Random.Range(1, 100) <= 50)
                                {
                                    layer2.transform.transform.renderer.enabled = true;
                                    layer2.renderer.material = (Material)Resources.Load("Materials/Mountains/" + TuningParameters.GetRandomEnum<TuningParameters.MATERIALS_FOR_UPPER_MOUNTAINS_GEM>());
                                }
                            }

                            layer3.transform.renderer.enabled = true;
                            layer3.renderer.material = (Material)Resources.Load("materials/Desolation/" + (TuningParameters.MATERIALS_FOR_CITY_AREA_DESOLATION)desolateTexture);
                        }
                        else if(cityOnThisTile == null && anticipateDesolation)
                        {
                            if(desolate)
                            {
                                layer1.transform.renderer.enabled = true;
                                layer1.renderer.material = (Material)Resources.Load("materials/Mountains/" + (TuningParameters.MATERIALS_FOR_LOWER_MOUNTAINS_GEM)textureId);

                                if(Random.Range(1, 100) <= 50)
                                {
                                    layer2.transform.transform.renderer.enabled = true;
                                    layer2.renderer.material = (Material)Resources.Load("Materials/Mountains/" + TuningParameters.GetRandomEnum<TuningParameters.MATERIALS_FOR_UPPER_MOUNTAINS_GEM>());
                                }
                            }
                            else if(beingWorked)
                            {
                                layer1.transform.renderer.enabled = true;
                                layer1.renderer.material = (Material)Resources.Load("materials/Mountains/" + (TuningParameters.MATERIALS_FOR_LOWER_MOUNTAINS_GEM)textureId);

                                if(Random.Range(1, 100) <= 50)
                                {
                                    layer2.transform.transform.renderer.enabled = true;
                                    layer2.renderer.material = (Material)Resources.Load("Materials/Mountains/" + TuningParameters.GetRandomEnum<TuningParameters.MATERIALS_FOR_UPPER_MOUNTAINS_GEM>());
                                }
                            }
                            else if(anticipateDesolation && !beingWorked)
                            {
                                layer2.transform.transform.renderer.enabled = false;
                            }

                            layer3.transform.renderer.enabled = true;
                            layer3.renderer.material = (Material)Resources.Load("materials/Desolation/" + (TuningParameters.MATERIALS_FOR_ANTICIPATED_DESOLATION)desolateTexture);
                        }
                        break;
                    case TuningParameters.Type.Water:
                        // Water sinks to z 5 on Unity layer 8, keeps the overlay at unit scale and
                        // rebuilds beaches against its neighbours.
                        transform.gameObject.transform.position = new Vector3(transform.position.x, transform.position.y, 5f); 
                        gameObject.layer = 8;  
                        layer3.transform.localScale = new Vector3(1f, 1f, 1f);
                        Scene.CreateBeaches(mapTiles, this);          
                        break;
                    case TuningParameters.Type.battlefield:
                        // Battlefield tiles always get random lower grass. On 14 of 99 rolls
                        // textureId becomes 0 or 1 and rotation 0 to 359, and above Low quality a
                        // decal pair (upper layer and specular) is shown with that variant,
                        // rotation and one random scale from 1.5 to 7.1. The D variants are used
                        // while the player attacks a monster.
                        transform.gameObject.transform.position = new Vector3(transform.position.x, transform.position.y, -1);
                        layer1.transform.renderer.enabled = true;
                        layer1.renderer.material = (Material)Resources.Load("materials/Grass/" + TuningParameters.GetRandomEnum<TuningParameters.MATERIALS_FOR_LOWER_BATTLEFIELD>());
                        
                        if(Random.Range(1, 100) <= 14)
                        {
                            textureId = Random.Range(0, 2);
                            rotation = Random.Range(0, 360);
                            if(Quality.LEVEL != Quality.QualityType.Low)
                            {
                                layer2.transform.transform.renderer.enabled = true;
                                if(CombatState.FIGHTING_MONSTER && CombatState.PLAYER_IS_ATTACKING)
                                    layer2.transform.renderer.material = (Material)Resources.Load("Materials/Grass/" + (TuningParameters.MATERIALS_FOR_UPPER_BATTLEFIELD_D)textureId);
                                else
                                    layer2.transform.renderer.material = (Material)Resources.Load("Materials/Grass/" + (TuningParameters.MATERIALS_FOR_UPPER_BATTLEFIELD)textureId);
                                float scale = Random.Range(1.5f, 7.1f);
                                layer2.transform.transform.localScale = new Vector3(scale, 1f, scale);
                                layer2.transform.transform.localRotation = Quaternion.Euler(new Vector3(0, rotation, 0));
                                layer3.transform.renderer.enabled = true;
                                if(CombatState.FIGHTING_MONSTER && CombatState.PLAYER_IS_ATTACKING)
                                    layer3.renderer.material = (Material)Resources.Load("Materials/Grass/" + (TuningParameters.MATERIALS_FOR_SPECULAR_BATTLEFIELD_D)textureId);
                                else
                                    layer3.renderer.material = (Material)Resources.Load("Materials/Grass/" + (TuningParameters.MATERIALS_FOR_SPECULAR_BATTLEFIELD)textureId);
                                layer3.transform.localScale = new Vector3(scale, 1f, scale);
                                layer3.transform.localRotation = Quaternion.Euler(new Vector3(0, rotation, 0));
                            }
                        }
                        else
                        {
                            layer2.transform.transform.renderer.enabled = false;
                        }
                    break;
                }
            }
            // The desolation overlays on layer3 and layer4 share the tile's rotation so the two
            // stay aligned.
            if(desolate || anticipateDesolation)
            { 
                layer3.transform.localRotation = Quaternion.Euler(0, rotation, 0);
                layer4.transform.localRotation = Quaternion.Euler(0, rotation, 0);
            }
        }
        // Explored desolate tiles outside every city's range get the current frame of the 2 by 2
        // nest sheet.
        if((desolate && explored && !(bool)inCityWorkRange))
        {
            UpdateNestAnimation();
        }
        // Alpha is applied last, after layer3's material has been chosen.
        UpdateDesolationAlpha();
    }

	/// <summary>
	/// Picks a random rotation from 0 to 359 and a textureId from 0 to 2, which fits the base-3
	/// slot in the compact save.
	/// </summary>
	public void SetRotationAndTileTextureForTile()
	{
		rotation = UnityEngine.Random.Range(0, 360);
		textureId = UnityEngine.Random.Range(0, 3);
	}

    /// <summary>
    /// explored is set before ChangeToType so the explored branch runs; a nest on the tile is then
    /// made visible.
    /// </summary>
    public void Discover(Tile[,] mapTiles)
    {
        explored = true;
        ChangeToType(currentType, mapTiles);
        if(monsterNest != null)
        {
            monsterNest.SetVisible(true);
        }
    }

	/// <summary>
	/// One turn of land change for this tile: forests start ForestDisappearEffect, while plains,
	/// mountains and gems flip their desolation and rebuild. Water and battlefield are left alone.
	/// </summary>
	public void AdvanceLand(Tile[,] mapTiles)
	{
		// degradate forests
		if (currentType == TuningParameters.Type.Forest)
		{
			StartCoroutine(ForestDisappearEffect(mapTiles));
		}
		else if (currentType == TuningParameters.Type.Plains)
		{
			// A structure flagged DestroyWhenLandTurnsDesolate is removed whichever way desolation
			// flips, before the visuals are rebuilt.
			if(structure != null && structure.DestroyWhenLandTurnsDesolate)
				DestroyStructure();
			if (desolate)
			{
				// desolate is cleared before ChangeToType so healthy terrain is drawn;
				// remainingTurns is reseeded there only if both counters are already zero or
				// below.
				desolate = false;
				ChangeToType(TuningParameters.Type.Plains, mapTiles);
			}
			else
			{
				desolate = true;
				ChangeToType(currentType, mapTiles);
				// Only when the counter has run out is a new one drawn: 5233000 plus the truncated
				// mean of two draws from 0 to 5232999, giving 5233000 to 10465999.
				if (remainingTurns <= 0)
					remainingTurns = 5233000 + (int)((float)(UnityEngine.Random.Range(0, 5233000) + UnityEngine.Random.Range(0, 5233000)) / 2f);
			}
		}
		else if (currentType == TuningParameters.Type.Mountains || currentType == TuningParameters.Type.Gems)
		{
			if(structure != null && structure.DestroyWhenLandTurnsDesolate)
				DestroyStructure();
			if (desolate)
			{
				desolate = false;
				ChangeToType(currentType, mapTiles);
			}
			else
			{
				desolate = true;
				ChangeToType(currentType, mapTiles);
				// Mountains and gems get the fixed value 5233000 instead of a random one.
				if (remainingTurns <= 0)
					remainingTurns = 5233000;
			}
		}
	}

    //for selectable tiles, these will show the map edges based on the positions of other tiles
    public void CreateMapEdges(Tile[,] mapTiles)
    {
        // Picks a fog-edge material and rotation for an unexplored selectable tile from which of
        // its eight neighbours are explored. Flags go into the static exploredTilesAround scratch
        // array, shared by all tiles and overwritten on each call. Neighbours outside the map
        // count as unexplored; myX indexes the first array dimension with clockwiseRows and myY
        // the second with clockwiseCols.
        int myX = (int) tileArrayCoordinates.x, myY = (int) tileArrayCoordinates.y;        
        // layer4 is shown at unit scale here because ChangeFog only swaps its material and
        // rotation.
        layer4.renderer.enabled = true;
        layer4.transform.localScale = new Vector3(1f, 1f, 1f);
        int x = -1, y = -1;
        //index up to 8 clockwise
        for(int i = 0; i < 8; ++ i)
        {            
            x = myX + clockwiseRows[i];
            y = myY + clockwiseCols[i];
            exploredTilesAround[i] = (x >= 0 && x < mapTiles.GetLength(0) && y >= 0 && y < mapTiles.GetLength(1) && mapTiles[x, y].explored);
        }
        
        //expand explored tile region if there are two squares of explored tiles separated by a diamond
        for(int i = 0; i < 8; ++ i)
        {
            // Two explored neighbours two or three positions apart clockwise get the positions
            // between them marked, so the region reads as one block: corners 0 and 2 mark edge 1,
            // while 0 and 3 mark 1 and 2. Marks are written in place during the loop, so later
            // indexes see earlier ones.
            if(exploredTilesAround[i])
            {
                if(exploredTilesAround[(i + 3) % 8])
                {
                    exploredTilesAround[(i + 2) % 8] = true;
                    exploredTilesAround[(i + 1) % 8] = true;
                }
                else if(exploredTilesAround[(i + 2) % 8])
                {
                    exploredTilesAround[(i + 1) % 8] = true;
                }
            }
        }
        
        //count number of odd positioned explored tiles (corresponding to the sides of the central diamond)
        int diamondCount = 0;
        // Odd indexes are the four edge neighbours; after the fill, any two adjacent explored
        // corners have already marked the edge between them.
        for(int i = 1; i < 8; i += 2)
        {
            if(exploredTilesAround[i])
            {
                ++ diamondCount;
            }
        }
        
        switch(diamondCount)
        {
            // No edge is explored, so at most two opposite corners are. One corner gives the outer
            // corner piece turned -90 per corner step, so corner 4 alone gives -180. Corners 0 and
            // 4 give the across piece at 90, and 2 and 6 give it at 0. With no explored neighbour
            // the Initial fog stays.
            case 0:
                int neighbourCount = 0;
                for(int i = 0; i < 8; i += 2)
                {
                    if(exploredTilesAround[i])
                    {
                        ++ neighbourCount;
                    }
                }
                if(neighbourCount == 1)
                {
                    int result = 0;
                    for(int i = 0; i < 4; ++ i)
                    {
                        if(exploredTilesAround[2 * i])
                        {
                            result -= (i * 90);
                        }
                    }
                    ChangeFog(TuningParameters.FOG_MATERIALS.MapEdgeCornerOut1, result);
                }
                else if(neighbourCount == 2)
                {
                    int result = (exploredTilesAround[0]) ? 90 : 0;
                    ChangeFog(TuningParameters.FOG_MATERIALS.MapEdgeCornerAcross1, result);
                }
                else
                {
                    ChangeFog(TuningParameters.FOG_MATERIALS.Initial, 0);
                }
                break;
            case 1:
                // A single explored edge turns the straight edge piece -90 for each step from edge
                // 1, so edge 5 alone gives -180.
                int deltaAngle = 0;
                for(int i = 0; i < 4; ++ i)
                {
                    if(exploredTilesAround[(2 * i + 1) % 8])
                    {
                        deltaAngle -= (i * 90);
                    }
                }
                ChangeFog(TuningParameters.FOG_MATERIALS.MapEdge1, deltaAngle);
                break;
            case 2:
                // Equal flags at 1 and 5 mean the two edges are 1 and 5 or 3 and 7, opposite
                // sides, drawn with the centre piece. Otherwise they are adjacent and the inner
                // corner turns from 90 by -90 per step: edges 1 and 3 give 90, 3 and 5 give 0, and
                // 7 and 1 give -180.
                if(exploredTilesAround[1] == exploredTilesAround[5])
                {
                    ChangeFog(TuningParameters.FOG_MATERIALS.MapEdgeCenter, 0);
                }
                else
                {
                    int result = 90;
                    for(int i = 0; i < 4; ++ i)
                    {
                        if(exploredTilesAround[(2 * i + 1) % 8] && exploredTilesAround[(2 * i + 3) % 8])
                        {
                            result -= (i * 90);
                        }
                    }
                    ChangeFog(TuningParameters.FOG_MATERIALS.MapEdgeCornerIn1, result);
                }
                break;
            default:
                // Three or four explored edges also use the centre piece.
                ChangeFog(TuningParameters.FOG_MATERIALS.MapEdgeCenter, 0);
                break;
        }
    }
    
    //changes the map tile's texture to revealed
    public void ChangeFog(TuningParameters.FOG_MATERIALS fogType, int angle)
    {
        // Loads the material named by the enum from materials/Map, records it in fogMaterial and
        // turns layer4 about y by angle degrees; layer4 moves to Unity layer 9 as in the
        // unexplorable case.
        layer4.gameObject.layer = 9;
        layer4.renderer.material = (Material)Resources.Load("materials/Map/" + fogType);
        fogMaterial = fogType;
        layer4.transform.localRotation = Quaternion.Euler(new Vector3(0f, angle, 0f));
    }
    
    //set data from a string
    public void SetVariablesFromStringOld(string input)
    {
        // example:  "(12.0, 0.0, 12.0)+4+True+discovered+False+False+28+20+0+241+True+3"
        string[] variables = input.Split(new char[]{'+'});
        // Reads the older plus-separated format one field at a time. Each field is read only if
        // present, so a short string leaves later properties as they were, and integer fields that
        // fail to parse keep their current values too. Fields 3, 5 and 6 are skipped.
        int index = 0;
        if(variables.Length > index)
        {
            tileArrayCoordinates = SaveAndLoad.ConvertStringToVector3(variables[index++]);
        }
        if(variables.Length > index)
        {
            currentType = TuningParameters.ConvertToType(variables[index++]);
        }
        if(variables.Length > index)
        {
            explored = SaveAndLoad.ConvertStringToBoolean(variables[index++]);
        }
        index++;
        
        if(variables.Length > index)
        {
            // This assignment goes through the desolate setter and can make the owning city
            // refresh its towers.
            desolate = SaveAndLoad.ConvertStringToBoolean(variables[index++]);
        }
        
        // empty field for discovered2        
        index++;
        // empty field for highlighted
        index++;
        int tempNum;
        if(variables.Length > index)
        {
            if(int.TryParse(variables[index++], out tempNum))
            {
                remainingTurns = tempNum;
            }       
        }
        if(variables.Length > index)
        {
            if(int.TryParse(variables[index++], out tempNum))
            {
                startingRemainingTurns = tempNum;
            }       
        }
        if(variables.Length > index)
        {
            if(int.TryParse(variables[index++], out tempNum))
            {
                desolateTexture = tempNum;
            }       
        }
        if(variables.Length > index)
        {
            if(int.TryParse(variables[index++], out tempNum))
            {
                rotation = tempNum;
            }       
        }
        if(variables.Length > index)
        {
            forestTextureActive = SaveAndLoad.ConvertStringToBoolean(variables[index++]);
        }
        if(variables.Length > index)
        {
            if(int.TryParse(variables[index++], out tempNum))
            {
                textureId = tempNum;
            }       
        }
                
    }
    
    //set data from a string
    public void SetVariablesFromString(string input, int x, int y)
    {
        // example:  (7)131801
        // WTR1
        if(input.Length == 1)
        {
            // A one-character entry is a water tile that stores only exploration, as
            // SaveVariablesToStringBuilder writes it; the counters and the structure reference are
            // cleared.
            currentType = TuningParameters.Type.Water;
            remainingTurns = 0;
            startingRemainingTurns = 0;
            structure = null;
            explored = input == "1";
        }
        else if(input.Length >= 10)
        {
            // Fixed layout by character: 0 type, 1 to 2 structure wait turns, 3 structure id, 4 to
            // 5 remainingTurns, 6 to 7 startingRemainingTurns, 8 to 9 packed flags, 10 onward
            // rotation. The locals reuse property names, so the property writes below use this.
            // Strings of 2 to 9 characters match neither branch and change nothing.
            string types = input.Substring(0, 1);
            string structure = input.Substring(1, 2);
            string structureID = input.Substring(3, 1);
            string remainingTurns = input.Substring(4, 2);
            string startingRemainingTurns = input.Substring(6, 2);
            string misc = input.Substring(8, 2);
            string rotation = input.Substring(10);
            
            tileArrayCoordinates = new Vector3(x, y, 0f);
            currentType = TuningParameters.ConvertToType(types);

            int structureId;
            int waitTurns;
            StructureType structureType = null;
            // A structure is rebuilt only when the id and the wait field both parse and the id
            // maps to a structure type; passing fromSave keeps FinaliseStructure silent when the
            // wait is 0.
            if(int.TryParse(structureID, out structureId))
            {
                structureType = TuningParameters.GetStructureViaID(structureId);
                if(structureType != null && int.TryParse(structure, out waitTurns))
                {
                    CreateStructure(waitTurns, structureType, true);
                }
            }

            int intFromString;
            if(int.TryParse(remainingTurns, out intFromString))
            {
                this.remainingTurns = intFromString;
            }
            else
                this.remainingTurns = 0;

            if(int.TryParse(startingRemainingTurns, out intFromString))
            {
                this.startingRemainingTurns = intFromString;
            }     
            else
                this.startingRemainingTurns = 0;     

            // Unpacks a mixed-radix number, lowest digit first: desolateTexture base 3, desolate
            // base 2, explored base 2, textureId base 3. For 23: 23 % 3 = 2 for desolateTexture, 7
            // % 2 = 1 desolate, 3 % 2 = 1 explored, 1 % 3 = 1 textureId.
            if(int.TryParse(misc, out intFromString))
            {
                int mods = 3;
                int rem = intFromString % mods;
                intFromString /= mods;
                this.desolateTexture = rem;

                mods = 2;
                rem = intFromString % mods;
                intFromString /= mods;
                this.desolate = rem == 1;

                mods = 2;
                rem = intFromString % mods;
                intFromString /= mods;
                this.explored = rem == 1;

                mods = 3;
                rem = intFromString % mods;
                intFromString /= mods;
                this.textureId = rem;
            }       

            // An empty rotation tail loads as 0, and so does one that fails to parse.
            int rot = 0;
            if(rotation == null || rotation.Length == 0 || int.TryParse(rotation, out rot))
            {
                this.rotation = rot;
            }  
            else
                this.rotation = 0;     
        }
    }
    
    //turns information about this map tile into a string
    public void SaveVariablesToStringBuilder(System.Text.StringBuilder s)
    {
        // Water is written as a single 0 or 1 so the loader can tell it by length. Every other
        // type writes the fixed ten-character prefix that SetVariablesFromString reads, then the
        // rotation digits, which need no delimiter because they form the tail.
        if(currentType == TuningParameters.Type.Water)
        {
            s.Append(explored ? "1" : "0");
        }
        else
        {
            s.Append(SaveAndLoad.IntToFixedLengthString((int)currentType, 1));
            // A missing structure is written as wait -1 and id 0; a finished structure writes wait
            // 0, since negative ConstructionTurns are clamped.
            int waitTurns = structure == null ? -1 : Mathf.Max(0, structure.ConstructionTurns);
            s.Append(SaveAndLoad.IntToFixedLengthString(waitTurns, 2));
            int structureID = structure == null ? 0 : structure.ID;
            s.Append(SaveAndLoad.IntToFixedLengthString(structureID, 1));
            s.Append(SaveAndLoad.IntToFixedLengthString(remainingTurns, 2));
            s.Append(SaveAndLoad.IntToFixedLengthString(startingRemainingTurns, 2));
            // Inverse of the loader's unpacking: desolateTexture plus 3 times desolate plus 6
            // times explored plus 12 times textureId. mods ends at 36, whose two digits set the
            // field width; desolateTexture 2, desolate and explored true and textureId 1 give 2 +
            // 3 + 6 + 12 = 23.
            int mods = 1;
            int val = 0;
            val += desolateTexture * mods;
            mods *= 3;
            val += (desolate ? 1 : 0) * mods;
            mods *= 2;
            val += (explored ? 1 : 0) * mods;
            mods *= 2;
            val += textureId * mods;
            mods *= 3;

            s.Append(SaveAndLoad.IntToFixedLengthString(val, mods.ToString().Length));
            s.Append(rotation);
        }
    }
    
    /// <summary>
    /// Moves layer4 along world x at 10 times the direction times the tile's factor units per
    /// second, scaled by Time.deltaTime; factor 1.2 with direction 1 gives 12 units per second. It
    /// does nothing unless a cloud was started and not since cleared by ChangeToType.
    /// </summary>
    public void MoveCloudsAround(int directionMultiplier)
    {
        if(cloudsAreMoving)
            layer4.transform.position += new Vector3(10 * directionMultiplier * uniqueCloudMovementFactor, 0f, 0f) * Time.deltaTime;
    }
    
    /// <summary>
    /// Projects the tile's world position through the main camera and drops the depth.
    /// </summary>
    public Vector2 ScreenPosition()
    {
        Vector3 screenPos = Camera.main.WorldToScreenPoint(transform.position);
        return new Vector2(screenPos.x, screenPos.y);
    }

    /// <summary>
    /// Fades the anticipated overlay in as the tile nears desolation: non-gem tiles go from 0.25 at
    /// nine turns to 0.82 at one, gem tiles are 0.5 at two and 0.75 at one, and any other count
    /// such as 0 gives 1. Only layer3's colour alpha changes, and only while layer3 is rendered.
    /// </summary>
    public void UpdateDesolationAlpha()
    {        
        if(explored && anticipateDesolation)
        {
            float alpha = 1f;
            if(currentType == TuningParameters.Type.Gems)
            {
                if(remainingTurns == 2)
                    alpha = 0.5f;
                else if(remainingTurns == 1)
                    alpha = 0.75f;
            }
            else
            {
                if(remainingTurns == 9)
                    alpha = 0.25f;
                else if(remainingTurns == 8)
                    alpha = 0.3f;
                else if(remainingTurns == 7)
                    alpha = 0.35f;
                else if(remainingTurns == 6)
                    alpha = 0.4f;
                else if(remainingTurns == 5)
                    alpha = 0.45f;
                else if(remainingTurns == 4)
                    alpha = 0.5f;
                else if(remainingTurns == 3)
                    alpha = 0.6f;
                else if(remainingTurns == 2)
                    alpha = 0.7f;
                else if(remainingTurns == 1)
                    alpha = 0.82f;
            }
                
            if(layer3 != null && layer3.renderer.enabled && layer3.renderer.material != null)
            {
                Color c = layer3.renderer.material.color;
                layer3.renderer.material.color = new Color(c.r, c.g, c.b, alpha);
            }
        }
    }
        
    /// <summary>
    /// Shows a random cloud on layer4, raised to local height 31 and flattened on y, with a size
    /// factor from 0.8 to 1.6 that is doubled along x; ChangeToType later resets the height and
    /// stops the drift.
    /// </summary>
    public void EnableCloud()
    {
        float scale = Random.Range(0.8f, 1.6f);
        layer4.renderer.enabled = true;
        layer4.renderer.material = (Material)Resources.Load("Materials/Clouds/" + TuningParameters.GetRandomEnum<TuningParameters.CLOUD_TEXTURES>());
        layer4.transform.localScale = new Vector3(scale * 2f, 0f, scale * 1f);
        layer4.transform.localPosition = new Vector3(0f, 31f, 0f);
        cloudsAreMoving = true;
        uniqueCloudMovementFactor = Random.Range(0.7f, 1.5f);
    }

    public override string ToString()
    {
        // Debug summary; it evaluates the derived properties, so it reads the city, ruin and
        // structure references on every call.
        return ("currentType: " + currentType + " explored: " + explored +  " selectable: " + selectable +  " anticipateDesolation: " + anticipateDesolation +
            " desolate: " + desolate +  " beingWorked: " + beingWorked +  " Structure: " + (structure != null) +  " cityTile: " + cityTile + " occupied: " + occupied +  
            " food: " + food + " material: " + material +  " remainingTurns: " + remainingTurns +  " desolateTexture: " + desolateTexture +
            " rotation: " + rotation + " forestTextureActive: " + forestTextureActive + " tileArrayCoordinates: " + tileArrayCoordinates + " textureId " + textureId +
            " attachedToCity: " + attachedToCity);
    }

    /// <summary>
    /// Replaces the structure reference with a new one, spawns its prefab 20 units along -z, scales
    /// and names it, and adds a label showing the wait turns. A wait of 0 finalises at once, which
    /// removes that label again; otherwise the label is placed over the structure.
    /// </summary>
    public void CreateStructure(int waitTurns, StructureType structureType, bool fromSave = false)
    {
        structure = new Structure(structureType, waitTurns);
		   structure.go = (GameObject)GameObject.Instantiate(Resources.Load(structure.PrefabPath), transform.position + new Vector3(0f, 0f, -20f), Quaternion.Euler(90, 180, 0));
        structure.go.transform.localScale = new Vector3(1.35f * 60f, 1f, 1.3f * 60f);
        structure.go.name = structureType.Name;
        
        structure.label = Master.FONT1b.addTextInstance(waitTurns.ToString(), 0, 0, 0.9f, 15, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Top);

        if(waitTurns == 0)
        {
            FinaliseStructure(fromSave);
        }
        else
            UpdateStructureLabel();
    }

    public void FinaliseStructure(bool fromSave = false)
    {
        // The upgrade sound is skipped when restoring from a save. The prefab then gets its
        // finished sprite material and the countdown label is removed; structure and its object
        // must already exist.
        if(fromSave == false)
        {
            SoundManager.Instance().PlayDelayedSoundClip("City Upgrade", false, 0f);
        }
        structure.go.renderer.material = (Material) UnityEngine.Resources.Load(structure.SpriteMaterialPath); 
        if(structure.label != null)
        {
            structure.label.destroy();
            structure.label = null;
        }
    }

    public void UpdateStructureLabel()
    {
        // Refreshes the countdown text and places the label from the structure's screen point: x
        // shifted right by a fifth of the label width, y measured down from the screen top as a
        // negative value and shifted by half the label height. pos.y 600 on a 1080-pixel screen
        // gives -480 plus half the height.
        if(structure != null && structure.label != null)
        {
            structure.label.text = structure.ConstructionTurns.ToString();
            Vector3 pos = Camera.main.WorldToScreenPoint(structure.go.transform.position);
            structure.label.position = new Vector3(pos.x + structure.label.width / 5,
                -(Screen.height - pos.y) + structure.label.height / 2, 
                structure.label.position.z);
        }
    }

    public void DestroyStructure()
    {
        // With no structure it only sets the reference to null again.
        if(structure != null)
            GameObject.Destroy(structure.go);
        if(structure != null && structure.label != null)
        {
            structure.label.destroy();
            structure.label = null;
        }

        structure = null;
    }

    public void ToggleMineLabelVisible(bool visible)
    {
        // Only the label is null-checked; the structure itself must exist.
        if(structure.label != null)
            structure.label.hidden = !visible;
    }

    public void SetHighlighted(bool state)
    {
        // Each true call spawns a new combat tile indicator 25 units along -z at ten times scale,
        // tinted green at about half alpha, and keeps only the latest reference; false destroys
        // the stored indicator.
        if(state)
        {
            highlightIndicator = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/CombatState/TileIndicator"),
                transform.position + new Vector3(0f, 0f, -25f), Quaternion.Euler(new Vector3(270f, 0f, 0f)));
            highlightIndicator.transform.localScale = new Vector3(10, 10, 10);
            highlightIndicator.renderer.material.color = new Color(68f/255f, 194f/255f, 94f/255f, 128f/255f);
        }
        else
        {
            GameObject.Destroy(highlightIndicator);
        }
        highlighted = state;
    }

    // helper functions
    private void SetSpriteAnimation(int colCount, int rowCount, int rowNumber, int colNumber, int totalCells, int fps)
    {
        // Calculate index
        int index = (int)(Time.time * fps);
        // Repeat when exhausting all cells
        index = index % totalCells;

        // Size of every cell
        float sizeX = 1.0f / colCount;
        float sizeY = 1.0f / rowCount;
        Vector2 size = new Vector2(sizeX, sizeY);

        // split into horizontal and vertical index
        int uIndex = index % colCount;
        // Cells run left to right, then move down a row.
        int vIndex = index / colCount;

        // build offset
        // v coordinate is the bottom of the image in opengl so we need to invert.
        float offsetX = (uIndex + colNumber) * size.x;
        // Row 0 is the top of the sheet, so offsets start one cell below 1. With the nest call,
        // Time.time 2.5 at 3 fps gives index 7, 7 % 4 = 3, u 1 and v 1, and offset (0.5, 0).
        float offsetY = (1.0f - size.y) - (vIndex + rowNumber) * size.y;
        Vector2 offset = new Vector2(offsetX, offsetY);

        // layer3 and layer4 get the same frame so the overlay and its specular partner stay in
        // step.
        layer3.renderer.material.SetTextureOffset ("_MainTex", offset);
        layer3.renderer.material.SetTextureScale ("_MainTex", size);   

        layer4.renderer.material.SetTextureOffset ("_MainTex", offset);
        layer4.renderer.material.SetTextureScale ("_MainTex", size);     
    }

    private void UpdateAboveFogLayer()
    {
        // Only unexplored tiles can draw on layer5: a nest shows MonsterTop1 when
        // showMonsterNestAboveFog is set, otherwise a gem tile shows its mountain-in-fog variant
        // chosen by textureId. Every other case leaves layer5 disabled.
        Renderer r = layer5.renderer;
        bool enable = false;
        if(!explored)
        {
            if(monsterNest != null)
            {
                if(showMonsterNestAboveFog)
                {
                    r.material = (Material)Resources.Load("Materials/Map/MonsterTop1");
                    enable = true;
                }
            }
            else if(currentType == TuningParameters.Type.Gems)
            {
                r.material = (Material)Resources.Load("Materials/Map/" + (
                    TuningParameters.MATERIALS_FOR_MOUNTAIN_IN_FOG)textureId);
                enable = true;
            }
        }
        r.enabled = enable;
    }

    private void SetInitialTurnsRemaining()
    {
        // Seeds both counters only for a non-desolate tile whose counters are both zero or below.
        // Random.Range excludes the upper bound, so rndTurn + 1 makes it inclusive: plains 33 to
        // 53, mountains 22 to 36, gems exactly 3, forests the manager's base plus 0 to its
        // variance, water and battlefield 0.
        if((startingRemainingTurns <= 0 && remainingTurns <= 0) && !desolate)
        {
            int baseTurn = 0;
            int rndTurn = 0;
            switch (currentType)
            {
                case TuningParameters.Type.Plains:
                    baseTurn = 33;
                    rndTurn = 20;
                    break;
                case TuningParameters.Type.Forest:
                    baseTurn = EmperorManager.Instance().ForestLifetime();
                    rndTurn = EmperorManager.Instance().ForestLifetimeVariance();
                    break;
                case TuningParameters.Type.Mountains:
                    baseTurn = 22;
                    rndTurn = 14;
                    break;
                case TuningParameters.Type.Gems:
                    baseTurn = 3;
                    rndTurn = 0;
                    break;
                case TuningParameters.Type.Water:
                    break;
                case TuningParameters.Type.battlefield:
                    break;
                default:
                    break;
            }
            remainingTurns = baseTurn + UnityEngine.Random.Range(0, rndTurn + 1);
            startingRemainingTurns = remainingTurns;
        }
    }

	/// <summary>
	/// Coroutine started by AdvanceLand that turns a forest into plains with a short animation.
	/// remainingTurns is set first to 10 plus 0 to 6, so the ChangeToType call does not reseed it
	/// and the new plains start outside the nine-turn anticipation window.
	/// </summary>
	IEnumerator ForestDisappearEffect(Tile[,] mapTiles)
	{
		// transform to plains
		remainingTurns = Mathf.CeilToInt(9.900001f) + UnityEngine.Random.Range(0, Mathf.CeilToInt(6f) + 1);
		ChangeToType(TuningParameters.Type.Plains, mapTiles);
		// The upper plains layer is hidden while layer1 plays the disappearing-forest sheet chosen
		// by textureId.
		layer2.renderer.enabled = false;
		// set disappearing texture
		layer1.renderer.material = (Material)Resources.Load("materials/Forests/" + (TuningParameters.MATERIALS_FOR_ANIMATED_FORESTS)textureId);
		// play sound
		SoundManager.Instance().PlayStationary3DSoundClip(transform.position, "Forest Disappear_softer", false, 1f);

		// animate through disappearing textures
		int index = 0;
		float timer = 0.0f;
		do {
			// The timer advances 9 units per second, so each of the four cells shows for about a
			// ninth of a second and the loop ends near 0.44 seconds. Index 0 uses offset (0, 0.5),
			// 1 uses (0.5, 0.5), 2 uses (0, 0) and 3 uses (0.5, 0).
			timer += Time.deltaTime * 9.0f;
			index = Mathf.FloorToInt(timer);
			if(index < 4)
			{
				// create texCoords
				// index starts from left-bottom to right-top, if image is 2x2 tiles
				const float sizeX = 0.5f;
				const float sizeY = 0.5f;
				Vector2 size = new Vector2(sizeX, sizeY);
				int uIndex = index % 2;
				int vIndex = index / 2;
				float offsetX = uIndex * size.x;
				// v coordinate is the bottom of the image in opengl so we need to invert.
				float offsetY = (1.0f - size.y) - vIndex * size.y;
				Vector2 offset = new Vector2(offsetX, offsetY);
				layer1.renderer.material.SetTextureOffset("_MainTex", offset);
				layer1.renderer.material.SetTextureScale("_MainTex", size);
			}
			// Yields once per frame; a frame long enough to push the timer past 4 skips the
			// remaining cells and ends the loop.
			yield return null;
		} while((int)timer < 4);
		// Rebuilds the tile as plains once the animation ends, so layer1 gets a regular plains
		// material in place of the animated sheet.
		ChangeToType(TuningParameters.Type.Plains, mapTiles);
	}
}
