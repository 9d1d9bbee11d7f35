/*
 * Keeps all grid and camera state in static fields shared between calls, and Reset clears the
 * combat grid, border list, grid fade and gem count between games. CreateGrid fills an array with
 * unexplored water tiles, GenerateLandMass then assigns terrain and redraws them, and
 * CreateBeaches and ApplyMaterials later redraw single tiles or the whole map. CreateGrid with
 * Combat usage records the grid that ExpandCombatMap rings with extra tiles, and DropGridOnWorld
 * spawns overlay cells that a coroutine animates through LerpGrid. MoveCamera or FindSelectedTile
 * is polled each frame: both advance a glide started by SetFocusedTile, and a tap that is not a
 * drag selects the tile under the pointer through LevelState.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Builds the tile grids (world map, main menu, combat field) and moves the camera over them.
/// Tile (i,j) sits at (i*100*pr, j*100*pr); the camera is orthographic at z = -500.
/// </summary>
public static class Scene
{
    private const int GEM_TILES = 8;
    /// <summary>
    /// Width in tiles of the ring ExpandCombatMap adds on every side: a 10×10 field becomes 26×26,
    /// so 676 − 100 = 576 new tiles.
    /// </summary>
    private const int COMBAT_BORDER = 8;
    /// <summary>
    /// Depth the overlay cells settle at; they start p units nearer the camera (more negative z)
    /// and move in toward it.
    /// </summary>
    private const float GRID_Z = -5f;

    /// <summary>
    /// When false, MoveCamera still finishes a glide but drops any press and drift.
    /// </summary>
    public static bool cameraCanMove = true;
    public static bool gridVisible = false;
    public static float gridLerpParam = 0f;
    public static int remainingGemTiles = GEM_TILES;
    /// <summary>
    /// Reset and ExpandCombatMap only empty this list; they do not destroy the objects in it.
    /// </summary>
    public static List<GameObject> combatBorder = new List<GameObject>();

    /// <summary>
    /// Set only by CreateGrid with Combat usage; ExpandCombatMap reads its size, so it throws if
    /// called after Reset and before that CreateGrid.
    /// </summary>
    private static Tile[,] combatGrid;
    /// <summary>
    /// Grid coordinates of the centre tile, not a world position.
    /// </summary>
    private static Vector3 startingPosition;
    private static List<GameObject> gridCells = new List<GameObject>();
    /// <summary>
    /// Set by DropGridOnWorld and read by LerpGrid on every frame of the animation.
    /// </summary>
    private static float gridScale, gridDrop;

    // pointer and camera motion
    private static bool pressed, dragging, gliding;
    /// <summary>
    /// pressPosition and lastPointer are screen pixels; velocity is world units per second.
    /// </summary>
    private static Vector3 pressPosition, lastPointer, velocity;
    private static Vector3 glideFrom, glideTo;
    private static float glideTimer;

    /// <summary>
    /// cameraCanMove and any spawned overlay cells are left as they are; DestroyGridOnWorld removes
    /// the cells.
    /// </summary>
    public static void Reset()
    {
        gliding = false;
        pressed = false;
        velocity = Vector3.zero;
        combatGrid = null;
        gridLerpParam = 0f;
        gridVisible = false;
        combatBorder.Clear();
        remainingGemTiles = GEM_TILES;
    }

    #region camera

    /// <summary>
    /// Returns world units per screen pixel and sets nothing: orthographicSize 384 on a 768-pixel
    /// screen gives 384 × 2 / 768 = 1.
    /// </summary>
    public static float SetCameraPixelRatio(Camera cam)
    {
        return cam.orthographicSize * 2f / Screen.height;
    }

    public static void SetCameraOnStart(Camera cam, Tile[,] tiles, TuningParameters.TileUsage usage, float pr)
    {
        // The world map needs one world unit per pixel; combat zooms on its own afterwards.
        if (usage == TuningParameters.TileUsage.Overworld)
            cam.orthographicSize = Screen.height / 2f;
        // Centres on the middle of the grid: a 21×21 grid with pr 1 puts the camera at (1000,
        // 1000), in front of the tiles at z 0.
        cam.transform.position = new Vector3((tiles.GetLength(0) - 1) / 2f * 100f * pr, (tiles.GetLength(1) - 1) / 2f * 100f * pr, -500f);
    }

    public static void MoveCamera(Camera cam, float pr)
    {
        // The glide advances before the cameraCanMove check, so a focus glide completes even while
        // dragging is disabled.
        StepGlide(cam);
        if (!cameraCanMove)
        {
            pressed = false;
            velocity = Vector3.zero;
            return;
        }

        Vector3 pointer = Input.mousePosition;
        // A press that starts over clickable UI is ignored, so it neither drags nor selects a
        // tile.
        if (Input.GetMouseButtonDown(0) && !UIHelp.IsHoveringOverClickableUIObject())
        {
            pressed = true;
            dragging = false;
            pressPosition = lastPointer = pointer;
            velocity = Vector3.zero;
        }

        if (pressed && Input.GetMouseButton(0))
        {
            // A press becomes a drag once it moves more than 9 pixels; a drag stops any glide.
            if (!dragging && (pointer - pressPosition).magnitude > 9f)
            {
                dragging = true;
                gliding = false;
            }
            if (dragging)
            {
                // Old minus new pointer moves the camera against the finger so the map follows it;
                // pr turns pixels into world units.
                Vector3 delta = (lastPointer - pointer) * pr;
                delta.z = 0f;
                cam.transform.position += delta;
                // Blends half the old velocity with this frame's speed; 10 units in 0.02 s is 500
                // u/s, so from rest velocity becomes 250. The 0.001 floor avoids dividing by a
                // zero frame time.
                velocity = Vector3.Lerp(velocity, delta / Mathf.Max(Time.deltaTime, 0.001f), 0.5f);
            }
            lastPointer = pointer;
        }
        else if (pressed)
        {
            // A release that never crossed the 9-pixel threshold counts as a tap and selects a
            // tile.
            pressed = false;
            if (!dragging)
                SelectTileUnderPointer();
        }
        else if (velocity != Vector3.zero)
        {
            // drift after release, slowing down
            cam.transform.position += velocity * Time.deltaTime;
            // At 60 fps velocity keeps about 1 − 4/60 ≈ 93% each frame; under 5 u/s it snaps to
            // zero so the drift ends.
            velocity = Vector3.Lerp(velocity, Vector3.zero, Time.deltaTime * 4f);
            if (velocity.magnitude < 5f)
                velocity = Vector3.zero;
        }
    }

    public static void ClampCamera()
    {
        Tile[,] tiles = LevelState.mapTiles;
        // Keeps the camera between the tiles half the ocean border in from two opposite corners:
        // OCEAN_BORDER 4 on a 30×30 map limits it to tiles (2,2) through (27,27). It uses
        // Camera.main and LevelState.mapTiles, not arguments.
        int b = TuningParameters.OCEAN_BORDER / 2;
        Vector3 min = tiles[b, b].transform.position;
        Vector3 max = tiles[tiles.GetLength(0) - 1 - b, tiles.GetLength(1) - 1 - b].transform.position;
        Vector3 pos = Camera.main.transform.position;
        Camera.main.transform.position = new Vector3(Mathf.Clamp(pos.x, min.x, max.x), Mathf.Clamp(pos.y, min.y, max.y), pos.z);
    }

    public static void SetFocusedTile(Tile t)
    {
        glideFrom = Camera.main.transform.position;
        // The glide target keeps the camera at z −500, whatever the tile's depth.
        glideTo = new Vector3(t.transform.position.x, t.transform.position.y, -500f);
        glideTimer = 0f;
        gliding = true;
        velocity = Vector3.zero;
    }

    public static void SetFocusedTileInstantly(Tile t)
    {
        gliding = false;
        velocity = Vector3.zero;
        Camera.main.transform.position = new Vector3(t.transform.position.x, t.transform.position.y, -500f);
    }

    public static void UpdateFocussedTile(Tile[,] mapTiles)
    {
        // LevelState is moving the camera itself, so nothing of ours may pull it back afterwards.
        gliding = false;
        velocity = Vector3.zero;
    }

    public static void FindSelectedTile()
    {
        // Unlike MoveCamera, this selects on any release, with no drag threshold and no
        // cameraCanMove check.
        StepGlide(Camera.main);
        if (Input.GetMouseButtonUp(0) && !UIHelp.IsHoveringOverClickableUIObject())
            SelectTileUnderPointer();
    }

    private static void StepGlide(Camera cam)
    {
        if (!gliding)
            return;
        // Doubling deltaTime makes a glide last half a second; Vector3.Lerp clamps the timer, so
        // the last frame lands exactly on the target.
        glideTimer += Time.deltaTime * 2f;
        cam.transform.position = Vector3.Lerp(glideFrom, glideTo, glideTimer);
        if (glideTimer >= 1f)
            gliding = false;
    }

    private static void SelectTileUnderPointer()
    {
        Vector3 world = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        float pitch = 100f * LevelState.pixelRatio;
        // Rounding inverts the tile placement: with pr 1, x = 149 gives column 1 and x = 151 gives
        // column 2. Results off the map are ignored.
        int i = Mathf.RoundToInt(world.x / pitch);
        int j = Mathf.RoundToInt(world.y / pitch);
        if (i >= 0 && j >= 0 && i < LevelState.mapTiles.GetLength(0) && j < LevelState.mapTiles.GetLength(1))
            LevelState.SetSelectedTile(new Vector2(i, j));
    }

    #endregion

    #region map

    public static Tile[,] CreateGrid(Tile[,] tiles, float pr, TuningParameters.TileUsage usage)
    {
        for (int i = 0; i < tiles.GetLength(0); i++)
        {
            for (int j = 0; j < tiles.GetLength(1); j++)
            {
                // Any tile already in the array is overwritten, not destroyed.
                tiles[i, j] = CreateTile(i, j, pr);
            }
        }
        if (usage == TuningParameters.TileUsage.Combat)
            combatGrid = tiles;
        return tiles;
    }

    private static Tile CreateTile(int i, int j, float pr)
    {
        GameObject go = (GameObject)Object.Instantiate(Resources.Load("prefabs/tile"), new Vector3(i * 100f * pr, j * 100f * pr, 0f), Quaternion.Euler(90, 180, 0));
        go.transform.localScale = new Vector3(10f * pr, 1f, 10f * pr);
        Tile tile = go.GetComponent<Tile>();
        tile.tileArrayCoordinates = new Vector3(i, j, 0f);
        tile.currentType = TuningParameters.Type.Water;
        tile.explored = false;
        tile.selectable = false;
        tile.desolate = false;
        tile.SetRotationAndTileTextureForTile();
        // Random.Range with int bounds excludes the maximum, giving 0, 1 or 2 for the three
        // desolation materials.
        tile.desolateTexture = Random.Range(0, 3);
        return tile;
    }

    public static void GenerateLandMass(Tile[,] tiles, bool forMenu)
    {
        int w = tiles.GetLength(0), h = tiles.GetLength(1);
        int b = TuningParameters.OCEAN_BORDER;
        for (int i = 0; i < w; i++)
        {
            for (int j = 0; j < h; j++)
            {
                Tile tile = tiles[i, j];
                // Tiles within b of any edge stay water: with OCEAN_BORDER 4 and width 30, columns
                // 0–3 and 26–29.
                if (i < b || j < b || i >= w - b || j >= h - b)
                {
                    tile.currentType = TuningParameters.Type.Water;
                    continue;
                }
                float r = Random.value;
                // Draws 45% plains, 30% forest and 25% mountains before the neighbour copy below.
                if (r < 0.45f)
                    tile.currentType = TuningParameters.Type.Plains;
                else if (r < 0.75f)
                    tile.currentType = TuningParameters.Type.Forest;
                else
                    tile.currentType = TuningParameters.Type.Mountains;
                // Often repeat the neighbour's terrain so the land forms patches.
                if (i > b && Random.value < 0.35f)
                    tile.currentType = tiles[i - 1, j].currentType;
                // A new world starts with some wasteland, where monster nests can appear.
                if (!forMenu && tile.currentType == TuningParameters.Type.Plains && Random.value < 0.1f)
                    tile.desolate = true;
            }
        }
        // Materials go on only after every type is set, since ChangeToType receives the whole
        // array.
        foreach (Tile tile in tiles)
        {
            tile.ChangeToType(tile.currentType, tiles);
        }
        // The whole inside is land, so the centre is a land tile well away from every edge.
        startingPosition = new Vector3(w / 2, h / 2, 0f);
    }

    public static Vector3 GetStartingPosition()
    {
        return startingPosition;
    }

    public static void CreateBeaches(Tile[,] map, Tile t)
    {
        // Only explored water tiles get a beach overlay.
        if (!t.explored || t.currentType != TuningParameters.Type.Water)
            return;
        // Same shapes as Tile.CreateMapEdges, with land in place of explored tiles.
        bool[] land = new bool[8];
        int x = (int)t.tileArrayCoordinates.x, y = (int)t.tileArrayCoordinates.y;
        for (int i = 0; i < 8; i++)
        {
            int nx = x + Tile.clockwiseRows[i], ny = y + Tile.clockwiseCols[i];
            // Neighbours off the map count as water.
            land[i] = nx >= 0 && ny >= 0 && nx < map.GetLength(0) && ny < map.GetLength(1) && map[nx, ny].currentType != TuningParameters.Type.Water;
        }
        int edges = 0, corners = 0;
        // Even indices are counted as corners and odd ones as edges.
        for (int i = 0; i < 8; i += 2)
        {
            if (land[i]) corners++;
            if (land[i + 1]) edges++;
        }
        // Kept when no branch matches: three or four edges, or two opposite ones, give the centre
        // shape unrotated.
        TuningParameters.FOG_MATERIALS shape = TuningParameters.FOG_MATERIALS.MapEdgeCenter;
        int angle = 0;
        if (edges == 0 && corners == 0)
        {
            t.layer3.renderer.enabled = false;
            return;
        }
        else if (edges == 0 && corners == 1)
        {
            shape = TuningParameters.FOG_MATERIALS.MapEdgeCornerOut1;
            for (int i = 0; i < 4; i++)
                if (land[2 * i]) angle = -90 * i;
        }
        else if (edges == 0)
        {
            shape = TuningParameters.FOG_MATERIALS.MapEdgeCornerAcross1;
            angle = land[0] ? 90 : 0;
        }
        else if (edges == 1)
        {
            shape = TuningParameters.FOG_MATERIALS.MapEdge1;
            for (int i = 0; i < 4; i++)
                if (land[2 * i + 1]) angle = -90 * i;
        }
        else if (edges == 2 && land[1] != land[5])
        {
            shape = TuningParameters.FOG_MATERIALS.MapEdgeCornerIn1;
            angle = 90;
            for (int i = 0; i < 4; i++)
                if (land[2 * i + 1] && land[(2 * i + 3) % 8]) angle -= 90 * i;
        }
        t.layer3.renderer.enabled = true;
        // The enum name completes the path, e.g. "materials/Map/BeachMapEdge1".
        t.layer3.renderer.material = (Material)Resources.Load("materials/Map/Beach" + shape);
        t.layer3.transform.localRotation = Quaternion.Euler(0f, angle, 0f);
    }

    public static void ApplyMaterials(Tile[,] tiles)
    {
        // Redraws every tile from its final state, e.g. gem mountains shown through the fog.
        foreach (Tile tile in tiles)
        {
            tile.ChangeToType(tile.currentType, tiles);
        }
    }

    #endregion

    #region combat

    public static void CreateBattleGround(Tile[,] tiles, TuningParameters.Type type, float pr)
    {
        foreach (Tile tile in tiles)
        {
            // Only state changes; nothing is redrawn until ChangeToType runs.
            tile.desolate = false;
            tile.currentType = TuningParameters.Type.battlefield;
        }
    }

    public static void ExpandCombatMap(float pr)
    {
        combatBorder.Clear();
        int w = combatGrid.GetLength(0), h = combatGrid.GetLength(1);
        for (int i = -COMBAT_BORDER; i < w + COMBAT_BORDER; i++)
        {
            for (int j = -COMBAT_BORDER; j < h + COMBAT_BORDER; j++)
            {
                // Skips the inside so only the surrounding ring is built.
                if (i >= 0 && j >= 0 && i < w && j < h)
                    continue;
                Tile tile = CreateTile(i, j, pr);
                tile.explored = true;
                // Ring tiles lie outside combatGrid but are typed against it, and are marked
                // explored.
                tile.ChangeToType(TuningParameters.Type.battlefield, combatGrid);
                combatBorder.Add(tile.gameObject);
            }
        }
    }

    public static void DropGridOnWorld(Tile[,] tiles, float pr, float p)
    {
        // Earlier cells are destroyed first, so repeated calls do not stack overlays.
        DestroyGridOnWorld();
        gridScale = 9.5f * pr;
        gridDrop = p;
        gridLerpParam = 0f;
        foreach (Tile tile in tiles)
        {
            Vector3 pos = tile.transform.position;
            GameObject cell = (GameObject)Object.Instantiate(Resources.Load("Prefabs/CombatState/TileIndicator"), new Vector3(pos.x, pos.y, GRID_Z - p), Quaternion.Euler(270, 0, 0));
            cell.renderer.material.color = new Color(1f, 1f, 1f, 0.15f);
            gridCells.Add(cell);
        }
        // Places the cells at their starting depth and scale in the same frame they appear.
        LerpGrid(true);
        // A static class cannot run coroutines, so Master.master hosts it.
        Master.master.StartCoroutine(DropGrid());
    }

    private static IEnumerator DropGrid()
    {
        // The caller resets gridLerpParam right after DropGridOnWorld, so wait a frame first.
        do
        {
            yield return null;
            LerpGrid(true);
        } while (gridLerpParam < 1f && gridCells.Count > 0);
    }

    public static void LerpGrid(bool show)
    {
        // Rises from 0 to 1 over half a second and stays clamped at 1.
        gridLerpParam = Mathf.Clamp01(gridLerpParam + Time.deltaTime * 2f);
        // To hide, callers restart gridLerpParam at 0, since t = 1 − param runs backward from
        // fully shown.
        float t = show ? gridLerpParam : 1f - gridLerpParam;
        foreach (GameObject cell in gridCells)
        {
            Vector3 pos = cell.transform.position;
            cell.transform.position = new Vector3(pos.x, pos.y, GRID_Z - gridDrop * (1f - t));
            // At t 0 a cell sits gridDrop nearer the camera at double scale; at t 1 it rests at
            // GRID_Z at gridScale (pr 1: scale 19 down to 9.5).
            float s = gridScale * (2f - t);
            cell.transform.localScale = new Vector3(s, s, s);
        }
    }

    public static void DestroyGridOnWorld()
    {
        foreach (GameObject cell in gridCells)
        {
            Object.Destroy(cell);
        }
        // Clearing at once makes DropGrid's loop end on its next frame, even though Destroy only
        // takes effect at frame end.
        gridCells.Clear();
    }

    #endregion
}
