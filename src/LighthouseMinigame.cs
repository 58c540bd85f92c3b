/*
 * Runs a UI Toolkit lighthouse minigame on a 900 by 500 reference map that is scaled into the
 * "sea" element. The pointer aims a light, and idle ships start following once the light spot
 * reaches them. Each ship ends on rocks, at the lighthouse, on the top island, in a collision with
 * the other ship, or by running out of waiting time. OnEnable builds the fixed visuals and calls
 * StartGame, which resets the round and regenerates the rocks. Update then advances spawning,
 * movement and collisions in sub-steps of at most 0.05 s. Positions stay in map units and are
 * converted to pixels through MapScale and MapOffset, both recomputed from the sea's current
 * content rect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

[RequireComponent(typeof(UIDocument))]
public sealed class LighthouseMinigame : MonoBehaviour
{
    /// <summary>
    /// When Progress reaches this count, the game ends in victory; the score label also shows it as
    /// the goal.
    /// </summary>
    [SerializeField, Min(1)] int deliveriesToWin = 10;
    /// <summary>
    /// onBonusRequested fires only when Progress equals this value exactly, so once per round. From
    /// then on, spawns use governmentChanceAfterBonus.
    /// </summary>
    [SerializeField, Min(1)] int deliveriesToBonus = 2;
    /// <summary>
    /// Delay after a successful spawn; a failed spawn retries after 0.5 s instead.
    /// </summary>
    [SerializeField, Min(0.1f)] float spawnInterval = 5f;
    [SerializeField, Min(0f)] float firstSpawnDelay = 25f;
    /// <summary>
    /// An idle ship times out after this many seconds and blinks during the last tenth, so with 20
    /// s it blinks for the final 2 s.
    /// </summary>
    [SerializeField, Min(1f)] float waitingSeconds = 20f;
    /// <summary>
    /// Speed in map units per second.
    /// </summary>
    [SerializeField, Min(1f)] float shipSpeed = 65f;
    /// <summary>
    /// The spot is drawn with twice this as its diameter, and an idle ship starts following once it
    /// is within this radius plus 9 units of the aim.
    /// </summary>
    [SerializeField, Min(1f)] float lightSpotRadius = 35f;
    [SerializeField, Range(0f, 1f)] float governmentChance = 0.5f;
    [SerializeField, Range(0f, 1f)] float governmentChanceAfterBonus = 0.4f;
    /// <summary>
    /// Target count only; GenerateMap can place fewer if its attempts run out.
    /// </summary>
    [SerializeField, Range(1, 18)] int rockCount = 6;
    /// <summary>
    /// Normalized point inside LighthouseRect, measured from its top-left, where the beam starts.
    /// </summary>
    [SerializeField] Vector2 lampPosition = new(0.4779412f, 0.40384614f);
    [SerializeField] UnityEvent onShipSpawned = new();

    public UnityEvent onVictory = new();
    public UnityEvent<string> onDefeat = new();
    public UnityEvent onZombiePenaltyRequested = new();
    public UnityEvent onBonusRequested = new();

    [SerializeField] VisualTreeAsset shipTemplate;
    [SerializeField] VisualTreeAsset rockTemplate;
    [SerializeField] Sprite[] rockSprites;
    [SerializeField] Sprite governmentIslandSprite;
    [SerializeField] Sprite lighthouseIslandSprite;
    [SerializeField] Sprite governmentShipSprite;
    [SerializeField] Sprite[] otherShipSprites;
    [SerializeField] VisualTreeAsset islandTemplate;
    [SerializeField] VisualTreeAsset lighthouseTemplate;
    [SerializeField] VisualTreeAsset lightTemplate;
    [SerializeField] VisualTreeAsset explosionTemplate;
    [SerializeField] Camera sceneCamera;
    [SerializeField] LighthouseEnergy lighthouseEnergy;

    /// <summary>
    /// Maps each running explosion element to its tween so ClearExplosions can kill both; each
    /// entry removes itself when its tween completes.
    /// </summary>
    readonly Dictionary<VisualElement, Tween> _explosions = new();
    readonly System.Random _explosionRandom = new();
    /// <summary>
    /// Never holds more than two ships because UpdateSpawn stops at two; CheckShipCollision relies
    /// on this.
    /// </summary>
    readonly List<Ship> _ships = new(2);
    /// <summary>
    /// Each entry holds the rock's centre in map units as x and y and its radius as z; _rockViews
    /// is index-parallel.
    /// </summary>
    readonly List<Vector3> _rocks = new();
    readonly List<VisualElement> _rockViews = new();
    /// <summary>
    /// Contour points are normalized to 0..1 with y pointing down, and are scaled by IslandRect or
    /// LighthouseRect at each use.
    /// </summary>
    readonly List<Vector2[]> _islandContours = new();
    readonly List<Vector2[]> _lighthouseContours = new();

    Tween _mapShake;
    /// <summary>
    /// Offset currently added to the camera, kept so that only the change is applied on each call.
    /// </summary>
    Vector3 _cameraShakeOffset;
    VisualElement _island;
    VisualElement _lighthouse;
    /// <summary>
    /// Stays false while the sea has no size, because GenerateMap returns before setting it; Update
    /// then retries.
    /// </summary>
    bool _mapReady;
    float _spawnRemaining;
    UIDocument _document;
    Button _restart;
    VisualElement _root;
    VisualElement _sea;
    /// <summary>
    /// Non-null only while InvokeVictory is still waiting.
    /// </summary>
    Coroutine evacuationWait;
    VisualElement _radioSubtitleSlot;
    Label _score;
    Label _message;
    VisualElement _light;
    VisualElement _beam;
    VisualElement _spot;
    /// <summary>
    /// Last values written to the score label; -1 forces the next RefreshLabels call to rewrite it.
    /// </summary>
    int _displayedProgress = -1;
    int _displayedPenalties = -1;
    int _displayedCount = -1;
    bool _lightDirty = true;
    /// <summary>
    /// Light spot position in map units; (450, 250) is the centre of the 900 by 500 reference map.
    /// </summary>
    Vector2 _aim = new(450f, 250f);

    internal event Action ShipSpawned;

    public static event Action WindowVisibilityChanged;

    public int Progress { get; private set; }

    public int DeliveryGoal => deliveriesToWin;

    internal Sprite GovernmentShipIcon => governmentShipSprite;

    public int Penalties { get; private set; }

    public bool IsRunning { get; private set; }

    public bool IsOpen { get; private set; }

    public bool IsAwaitingEvacuation => evacuationWait != null;

    /// <summary>
    /// Static, so it reflects whichever instance last changed its open state.
    /// </summary>
    public static bool HasOpenWindow { get; private set; }

    /// <summary>
    /// Visible sea area in map units, which can reach past 0..900 or 0..500 when the aspect
    /// differs. For example, with a 1800x500 sea the scale is 1 and the offset is (450, 0), so x
    /// runs from -450 to 1350.
    /// </summary>
    Rect MapBounds => new(-MapOffset / MapScale, _sea.contentRect.size / MapScale);

    /// <summary>
    /// Largest scale that fits the whole 900 by 500 map inside the sea while keeping its aspect.
    /// </summary>
    float MapScale => Mathf.Min(_sea.contentRect.width / 900f, _sea.contentRect.height / 500f);

    Vector2 MapOffset => (_sea.contentRect.size - new Vector2(900f, 500f) * MapScale) * 0.5f;

    /// <summary>
    /// Government island is centred horizontally against the top edge of the visible bounds;
    /// LighthouseRect sits against the bottom edge.
    /// </summary>
    Rect IslandRect => IslandBounds(governmentIslandSprite, true);

    Rect LighthouseRect => IslandBounds(lighthouseIslandSprite, false);

    Vector2 Origin => LighthouseRect.position + Vector2.Scale(LighthouseRect.size, lampPosition);

    /// <summary>
    /// SetupVisualElements nulls _root when an element or template is missing, which turns this
    /// method and every public entry point into a no-op.
    /// </summary>
    void OnEnable()
    {
        SetupVisualElements();
        if (_root == null) {
            return;
        }
        RegisterCallbacks();
        StartGame();
    }

    /// <summary>
    /// Also used by the restart button. It cancels a pending victory wait first, restoring energy
    /// drain, so the previous round's onVictory cannot fire.
    /// </summary>
    public void StartGame()
    {
        if (_root == null) {
            return;
        }
        ClearEvacuationWait();
        // Removal runs backwards so indices stay valid; RemoveShip also stops the blink and
        // detaches the view.
        for (var i = _ships.Count - 1; i >= 0; i--) {
            RemoveShip(i);
        }
        ClearExplosions();
        StopMapShake();
        _ships.Clear();
        // If the sea has no size yet, GenerateMap leaves the flag false and Update regenerates the
        // map later.
        _mapReady = false;
        GenerateMap();
        Progress = 0;
        Penalties = 0;
        _spawnRemaining = firstSpawnDelay;
        _aim = new Vector2(450f, 250f);
        IsRunning = true;
        _lightDirty = true;
        _displayedProgress = _displayedPenalties = _displayedCount = -1;
        Open();
        _message.text = "Синие — на остров. Остальные — на скалы.";
        Refresh();
    }

    /// <summary>
    /// While the settings menu is open, this closes the window instead, so both are never shown at
    /// once.
    /// </summary>
    public void Open()
    {
        if (_root == null) {
            return;
        }
        if (AudioSettingsMenu.IsOpen) {
            Close();
            return;
        }
        _root.style.display = DisplayStyle.Flex;
        _root.style.visibility = Visibility.Visible;
        SetWindowOpen(true);
        RefreshLightBrightness();
        _lightDirty = true;
        Refresh();
    }

    /// <summary>
    /// Only hides the window; Update keeps simulating ships while the window is closed and skips
    /// only the visual Refresh.
    /// </summary>
    public void Close()
    {
        if (_root == null) {
            return;
        }
        StopMapShake();
        // Hiding with visibility keeps the sea in layout, so its content rect and the map scale
        // stay valid.
        _root.style.visibility = Visibility.Hidden;
        SetWindowOpen(false);
    }

    /// <summary>
    /// The early return keeps repeated calls from handing over the subtitle slot or raising the
    /// static event again.
    /// </summary>
    void SetWindowOpen(bool open)
    {
        if (IsOpen == open) {
            return;
        }
        IsOpen = open;
        HasOpenWindow = open;
        RadioSubtitles.SetMinigameHost(open ? _radioSubtitleSlot : null);
        WindowVisibilityChanged?.Invoke();
    }

    public void Toggle()
    {
        if (IsOpen) {
            Close();
            return;
        }
        Open();
    }

    public void RequestZombiePenalty()
    {
        Penalties++;
        onZombiePenaltyRequested.Invoke();
    }

    /// <summary>
    /// The IsRunning guard means only the first outcome of a round counts. Ships stop blinking but
    /// stay on the map. Victory keeps the window open and suspends energy drain for 7 s, while
    /// defeat closes the window at once.
    /// </summary>
    public void FinishGame(bool victory, string reason)
    {
        if (!IsRunning) {
            return;
        }
        foreach (var ship in _ships) {
            StopBlink(ship);
        }
        IsRunning = false;
        _message.text = victory ? "ПОБЕДА — остров получил все корабли" : "ПОРАЖЕНИЕ — " + reason;
        if (victory) {
            if (lighthouseEnergy != null) {
                lighthouseEnergy.DrainSuspended = true;
            }
            MusicSystem.PlaySfx(SoundId.MinigameVictory, true);
            evacuationWait = StartCoroutine(InvokeVictory());
            return;
        }
        Close();
        onDefeat.Invoke(reason);
    }

    IEnumerator InvokeVictory()
    {
        yield return new WaitForSeconds(7f);
        evacuationWait = null;
        if (lighthouseEnergy != null) {
            lighthouseEnergy.DrainSuspended = false;
        }
        onVictory.Invoke();
    }

    /// <summary>
    /// Stopping the coroutine here means onVictory is skipped, so drain suspension is lifted here
    /// instead.
    /// </summary>
    void ClearEvacuationWait()
    {
        if (evacuationWait == null) {
            return;
        }
        StopCoroutine(evacuationWait);
        evacuationWait = null;
        if (lighthouseEnergy != null) {
            lighthouseEnergy.DrainSuspended = false;
        }
    }

    /// <summary>
    /// Paused time skips everything. Sub-steps split, for example, a 0.12 s frame into 0.05, 0.05
    /// and 0.02, so a ship moving at 65 units/s advances at most 3.25 units per step, less than the
    /// 9-unit contact margins. The loop stops as soon as a step ends the game.
    /// </summary>
    void Update()
    {
        if (Time.timeScale == 0f || !IsRunning || _sea == null || _sea.contentRect.width <= 0f) {
            return;
        }
        if (!_mapReady) {
            GenerateMap();
        }
        float remaining = Time.deltaTime;
        while (remaining > 0f && IsRunning) {
            float step = Mathf.Min(remaining, 0.05f);
            UpdateSpawn(step);
            UpdateShips(step);
            CheckShipCollision();
            remaining -= step;
        }
        if (IsOpen) {
            Refresh();
        }
    }

    void UpdateSpawn(float dt)
    {
        // The spawn countdown pauses while two ships are on the map.
        if (_ships.Count >= 2) {
            return;
        }
        _spawnRemaining -= dt;
        if (_spawnRemaining <= 0f) {
            _spawnRemaining = TrySpawn() ? spawnInterval : 0.5f;
        }
    }

    /// <summary>
    /// Iterates backwards because RemoveShip can remove the current index, and stops once
    /// FinishGame clears IsRunning.
    /// </summary>
    void UpdateShips(float dt)
    {
        for (var i = _ships.Count - 1; i >= 0 && IsRunning; i--) {
            var ship = _ships[i];
            // Nothing clears following, so a ship stays captured by the light for the rest of its
            // life.
            if (!ship.following && Vector2.Distance(_aim, ship.position) <= lightSpotRadius + 9f) {
                ship.following = true;
                StopBlink(ship);
                ship.view.RemoveFromClassList("urgent");
            }
            if (!ship.following) {
                ship.remaining -= dt;
                if (ship.remaining > 0f && ship.remaining < waitingSeconds * 0.1f && ship.blink == null) {
                    StartBlink(ship);
                }
                // A timed-out government ship loses the round, while any other ship only costs a
                // penalty.
                if (ship.remaining <= 0f) {
                    RemoveShip(i);
                    if (ship.government) {
                        MusicSystem.PlaySfx(SoundId.MinigameGovernmentShipLost, true);
                        FinishGame(false, "правительственный корабль утонул");
                    } else {
                        MusicSystem.PlaySfx(SoundId.MinigameShipDocked, true);
                        _message.text = "Корабль причалил к маяку. Запрошен штраф зомби.";
                        RequestZombiePenalty();
                    }
                }
                // Idle ships do not move; only following ships travel.
                continue;
            }

            var previous = ship.position;
            // Ships head for the aim and stop on it rather than overshooting.
            ship.position = Vector2.MoveTowards(ship.position, _aim, shipSpeed * dt);
            // Direction updates only on horizontal motion, so the explosion flip is kept while
            // moving vertically or standing still.
            if (!Mathf.Approximately(ship.position.x, previous.x)) {
                ship.movingLeft = ship.position.x < previous.x;
            }
            var hitRock = false;
            foreach (var rock in _rocks) {
                // Hitting a rock needs the ship centre within rock radius plus 9. Rocks are
                // checked before the lighthouse and the island, so the first match in that order
                // decides the outcome.
                if (Vector2.Distance(ship.position, new Vector2(rock.x, rock.y)) < rock.z + 9f) {
                    hitRock = true;
                    break;
                }
            }
            if (hitRock) {
                SpawnExplosion(ship.position, ship.movingLeft);
                RemoveShip(i);
                if (ship.government) {
                    MusicSystem.PlaySfx(SoundId.MinigameGovernmentShipLost, true);
                    FinishGame(false, "синий корабль разбился о скалы");
                }
            } else if (TouchesIsland(ship.position, LighthouseRect, _lighthouseContours, 9f)) {
                RemoveShip(i);
                if (ship.government) {
                    MusicSystem.PlaySfx(SoundId.MinigameGovernmentShipDocked, true);
                    FinishGame(false, "правительственный корабль причалил к маяку");
                } else {
                    MusicSystem.PlaySfx(SoundId.MinigameShipDocked, true);
                    RequestZombiePenalty();
                }
            } else if (TouchesIsland(ship.position, IslandRect, _islandContours, 9f)) {
                RemoveShip(i);
                if (!ship.government) {
                    MusicSystem.PlaySfx(SoundId.MinigameWrongDelivery, true);
                    FinishGame(false, "чужой корабль доставлен на остров");
                } else {
                    Progress++;
                    // Uses equality so the bonus request fires a single time per round, even as
                    // Progress keeps growing.
                    if (Progress == deliveriesToBonus) {
                        onBonusRequested.Invoke();
                    }
                    if (Progress >= deliveriesToWin) {
                        FinishGame(true, "");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Both ships explode when their centres come within 24 units. Index 1 is removed before 0 so
    /// index 0 is still valid.
    /// </summary>
    void CheckShipCollision()
    {
        if (!IsRunning || _ships.Count != 2 || Vector2.Distance(_ships[0].position, _ships[1].position) > 24f) {
            return;
        }
        var first = _ships[0];
        var second = _ships[1];
        SpawnExplosion(first.position, first.movingLeft);
        SpawnExplosion(second.position, second.movingLeft);
        RemoveShip(1);
        RemoveShip(0);
        if (first.government || second.government) {
            MusicSystem.PlaySfx(SoundId.MinigameGovernmentShipLost, true);
            FinishGame(false, "правительственный корабль уничтожен при столкновении");
            return;
        }
        _message.text = "Корабли столкнулись и взорвались!";
    }

    void RemoveShip(int index)
    {
        StopBlink(_ships[index]);
        _ships[index].view.RemoveFromHierarchy();
        _ships.RemoveAt(index);
    }

    /// <summary>
    /// The tween runs a value from 1 to 0.25 and back every 0.25 s, and the setter snaps opacity to
    /// 0.25 or 1 around 0.6, so the ship flashes instead of fading.
    /// </summary>
    static void StartBlink(Ship ship)
    {
        ship.view.AddToClassList("urgent");
        ship.blink = DOTween.To(() => 1f, value => ship.body.style.opacity = value < 0.6f ? 0.25f : 1f, 0.25f, 0.25f)
            .SetEase(Ease.Linear)
            .SetLoops(-1, LoopType.Yoyo);
    }

    /// <summary>
    /// Works whether or not a blink is running, and always restores full opacity.
    /// </summary>
    static void StopBlink(Ship ship)
    {
        ship.blink?.Kill();
        ship.blink = null;
        ship.body.style.opacity = 1f;
    }

    /// <summary>
    /// Makes up to 90 tries, cycling left, right and bottom edges from a random first side, so each
    /// edge gets 30. Points sit 15 units inside the edge and at least 20 from the corners along it;
    /// the top edge, where the island sits, is never used.
    /// </summary>
    bool TrySpawn()
    {
        var bounds = MapBounds;
        int firstSide = UnityEngine.Random.Range(0, 3);
        for (var attempt = 0; attempt < 90; attempt++) {
            Vector2 position;
            switch ((firstSide + attempt) % 3) {
                case 0:
                    position = new Vector2(bounds.xMin + 15f, UnityEngine.Random.Range(bounds.yMin + 20f, bounds.yMax - 20f));
                    break;
                case 1:
                    position = new Vector2(bounds.xMax - 15f, UnityEngine.Random.Range(bounds.yMin + 20f, bounds.yMax - 20f));
                    break;
                default:
                    position = new Vector2(UnityEngine.Random.Range(bounds.xMin + 20f, bounds.xMax - 20f), bounds.yMax - 15f);
                    break;
            }
            if (!IsSpawnClear(position)) {
                continue;
            }
            float chance = Progress >= deliveriesToBonus ? governmentChanceAfterBonus : governmentChance;
            var ship = new Ship {
                position = position,
                government = UnityEngine.Random.value < chance,
                remaining = waitingSeconds,
            };
            ship.view = InstantiateVisual(shipTemplate);
            ship.body = ship.view.Q<VisualElement>("shipBody");
            var sprite = ship.government ? governmentShipSprite : otherShipSprites[UnityEngine.Random.Range(0, otherShipSprites.Length)];
            AddShipArtwork(ship.body, sprite, ship.government);
            // Ship size in map units is the sprite's pixel size times 2.5.
            ship.size = sprite.rect.size * 2.5f;
            ship.waitingBar = ship.view.Q<VisualElement>("waitingBar");
            ship.waitingFill = ship.view.Q<VisualElement>("waitingFill");
            ship.view.EnableInClassList("government", ship.government);
            _ships.Add(ship);
            MusicSystem.PlaySfx(SoundId.MinigameShipSpawned, true);
            onShipSpawned?.Invoke();
            ShipSpawned?.Invoke();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Requires 40 units beyond any rock radius, 60 units from a live ship and 35 units from either
    /// island outline.
    /// </summary>
    bool IsSpawnClear(Vector2 position)
    {
        foreach (var rock in _rocks) {
            if (Vector2.Distance(position, new Vector2(rock.x, rock.y)) < rock.z + 40f) {
                return false;
            }
        }
        foreach (var ship in _ships) {
            if (Vector2.Distance(position, ship.position) < 60f) {
                return false;
            }
        }
        return !TouchesIsland(position, IslandRect, _islandContours, 35f)
            && !TouchesIsland(position, LighthouseRect, _lighthouseContours, 35f);
    }

    /// <summary>
    /// Inserts five layers at the front of the body. The first four are tinted copies shifted 1.5
    /// px left, right, up and down, forming an outline; the fifth, untinted layer is added last and
    /// draws on top.
    /// </summary>
    static void AddShipArtwork(VisualElement body, Sprite sprite, bool government)
    {
        var background = new StyleBackground(sprite);
        var outlineColor = government ? new Color(0.11f, 0.19f, 0.26f) : new Color(0.16f, 0.13f, 0.11f);
        for (var i = 0; i < 5; i++) {
            var artwork = new VisualElement { pickingMode = PickingMode.Ignore };
            artwork.AddToClassList("ship-artwork");
            artwork.style.backgroundImage = background;
            if (i < 4) {
                float offset = i % 2 == 0 ? -1.5f : 1.5f;
                artwork.style.translate = i < 2 ? new Translate(offset, 0f) : new Translate(0f, offset);
                artwork.style.unityBackgroundImageTintColor = outlineColor;
            }
            body.Insert(i, artwork);
        }
    }

    void Refresh()
    {
        RefreshLabels();
        foreach (var ship in _ships) {
            Place(ship.view, ship.position);
            ship.view.style.width = ship.size.x * MapScale;
            ship.view.style.height = ship.size.y * MapScale;
            var toAim = _aim - ship.position;
            if (ship.following && toAim.sqrMagnitude > 0.01f) {
                // Atan2(x, -y) gives 0 degrees when the aim is straight up in UI coordinates,
                // where y grows downward.
                ship.body.style.rotate = new Rotate(Mathf.Atan2(toAim.x, -toAim.y) * Mathf.Rad2Deg);
            }
            if (!ship.following) {
                float screenX = MapOffset.x + ship.position.x * MapScale;
                float screenY = MapOffset.y + ship.position.y * MapScale;
                // Clamps the bar's on-screen x to 16 px inside the sea edges, so it stays readable
                // for ships spawned at the border.
                ship.waitingBar.style.left = ship.size.x * 0.5f * MapScale + Mathf.Clamp(screenX, 16f, _sea.contentRect.width - 16f) - screenX;
                ship.waitingBar.style.top = Mathf.Max(-10f, ship.size.y * 0.5f * MapScale + 2f - screenY);
                // The fill is quantized to 24 steps. For example, 10 of 20 s gives 12 steps and
                // 50%, while 10.1 s rounds up to 13 steps and about 54%.
                ship.waitingFill.style.width = Length.Percent(Mathf.Ceil(Mathf.Clamp01(ship.remaining / waitingSeconds) * 24f) / 24f * 100f);
            }
        }
        if (_lightDirty) {
            RefreshLight();
        }
    }

    /// <summary>
    /// Writes the label text only when a tracked value changes; penalties and ship count also force
    /// a rewrite.
    /// </summary>
    void RefreshLabels()
    {
        if (_displayedProgress == Progress && _displayedPenalties == Penalties && _displayedCount == _ships.Count) {
            return;
        }
        _displayedProgress = Progress;
        _displayedPenalties = Penalties;
        _displayedCount = _ships.Count;
        _score.text = string.Format("Правительственные корабли  {0} / {1}", Progress, deliveriesToWin);
    }

    /// <summary>
    /// The beam's bottom-centre is placed at Origin, with height equal to the pixel distance to the
    /// aim. Because both scales are equal, width reduces to 2 * radius * scale, the spot's pixel
    /// diameter; for example, radius 35 at scale 1 gives 70 px.
    /// </summary>
    void RefreshLight()
    {
        _lightDirty = false;
        float scaleX = MapScale;
        float scaleY = MapScale;
        var direction = _aim - Origin;
        Place(_spot, _aim, lightSpotRadius * 2f);
        float length = new Vector2(direction.x * scaleX, direction.y * scaleY).magnitude;
        float width = 2f * lightSpotRadius * scaleX * scaleY * direction.magnitude / Mathf.Max(length, 0.001f);
        _beam.style.width = width;
        _beam.style.height = length;
        _beam.style.left = MapOffset.x + Origin.x * scaleX - width / 2f;
        _beam.style.top = MapOffset.y + Origin.y * scaleY - length;
        _beam.style.rotate = new Rotate(Mathf.Atan2(direction.x * scaleX, -direction.y * scaleY) * Mathf.Rad2Deg);
    }

    void RefreshLightBrightness()
    {
        float energy = lighthouseEnergy != null ? Mathf.Clamp01(lighthouseEnergy.NormalizedEnergy) : 1f;
        // Opacity goes from 0.06 at zero energy to 1 at full, so half energy gives 0.53.
        _light.style.opacity = Mathf.Lerp(0.06f, 1f, energy);
    }

    /// <summary>
    /// Brightness updates only while the window is open; Open refreshes it when shown.
    /// </summary>
    void OnLightEnergyChanged(float charge)
    {
        if (IsOpen) {
            RefreshLightBrightness();
        }
    }

    /// <summary>
    /// Removes every sea child except "seaBackground" so a re-enable does not duplicate visuals.
    /// The light is added first, so it draws beneath islands, rocks, ships and explosions added
    /// later.
    /// </summary>
    void SetupVisualElements()
    {
        _document = GetComponent<UIDocument>();
        var rootElement = _document.rootVisualElement;
        _root = rootElement.Q<VisualElement>("overlay");
        _sea = rootElement.Q<VisualElement>("sea");
        _radioSubtitleSlot = rootElement.Q<VisualElement>("radio-subtitle-slot");
        _score = rootElement.Q<Label>("score");
        _message = rootElement.Q<Label>("message");
        _restart = rootElement.Q<Button>("restart");
        if (_root == null || _sea == null || _score == null || _message == null || _restart == null) {
            Debug.LogError("Assign LighthouseMinigame.uxml to the UIDocument.", this);
            _root = null;
            return;
        }
        if (!shipTemplate || !rockTemplate || !islandTemplate || !lighthouseTemplate || !lightTemplate) {
            Debug.LogError("Assign object VisualTreeAssets on LighthouseMinigame.", this);
            _root = null;
            return;
        }
        for (var i = _sea.childCount - 1; i >= 0; i--) {
            if (_sea[i].name != "seaBackground") {
                _sea.RemoveAt(i);
            }
        }
        _light = InstantiateVisual(lightTemplate);
        _beam = _light.Q<VisualElement>("beam");
        _spot = _light.Q<VisualElement>("spot");
        _island = InstantiateVisual(islandTemplate);
        _lighthouse = InstantiateVisual(lighthouseTemplate);
        _island.style.backgroundImage = new StyleBackground(governmentIslandSprite);
        _lighthouse.style.backgroundImage = new StyleBackground(lighthouseIslandSprite);
        ReadContours(governmentIslandSprite, _islandContours);
        ReadContours(lighthouseIslandSprite, _lighthouseContours);
    }

    /// <summary>
    /// Places rocks on a shuffled jittered grid. For 6 rocks on 900x500 bounds, sqrt(10.8) rounds
    /// up to 4 columns and 2 rows, giving 8 shuffled cells. Rock n always tries cells[n], so
    /// retries stay in the same cell. A try is rejected within radius + 36 of an island outline or
    /// of another rock's edge, and the total is capped at count * 100 tries.
    /// </summary>
    void GenerateMap()
    {
        foreach (var view in _rockViews) {
            view.RemoveFromHierarchy();
        }
        _rockViews.Clear();
        _rocks.Clear();
        // The negated comparison also rejects NaN, not just zero.
        if (!(MapScale > 0f)) {
            return;
        }
        var bounds = MapBounds;
        int count = rockCount;
        int columns = Mathf.CeilToInt(Mathf.Sqrt(count * bounds.width / bounds.height));
        int rows = Mathf.CeilToInt((float)count / columns);
        var cells = new List<int>();
        for (var i = 0; i < columns * rows; i++) {
            cells.Add(i);
        }
        for (var i = cells.Count - 1; i > 0; i--) {
            int j = UnityEngine.Random.Range(0, i + 1);
            (cells[i], cells[j]) = (cells[j], cells[i]);
        }
        for (var attempt = 0; attempt < count * 100 && _rocks.Count < count; attempt++) {
            float radius = UnityEngine.Random.Range(28f, 48f);
            int cell = cells[_rocks.Count];
            int column = cell % columns;
            int row = cell / columns;
            // Keeps each rock at least 5 units plus its radius inside the visible bounds, while
            // limiting it to its grid cell.
            float minX = Mathf.Max(bounds.xMin + radius + 5f, bounds.xMin + column * bounds.width / columns);
            float maxX = Mathf.Min(bounds.xMax - radius - 5f, bounds.xMin + (column + 1) * bounds.width / columns);
            float minY = Mathf.Max(bounds.yMin + radius + 5f, bounds.yMin + row * bounds.height / rows);
            float maxY = Mathf.Min(bounds.yMax - radius - 5f, bounds.yMin + (row + 1) * bounds.height / rows);
            var position = new Vector2(UnityEngine.Random.Range(minX, maxX), UnityEngine.Random.Range(minY, maxY));
            if (TouchesIsland(position, IslandRect, _islandContours, radius + 36f)
                || TouchesIsland(position, LighthouseRect, _lighthouseContours, radius + 36f)) {
                continue;
            }
            var overlaps = false;
            foreach (var rock in _rocks) {
                if (!(Vector2.Distance(position, new Vector2(rock.x, rock.y)) >= radius + rock.z + 36f)) {
                    overlaps = true;
                    break;
                }
            }
            if (overlaps) {
                continue;
            }
            _rocks.Add(new Vector3(position.x, position.y, radius));
            var rockView = InstantiateVisual(rockTemplate);
            if (rockSprites != null && rockSprites.Length != 0) {
                rockView.style.backgroundImage = new StyleBackground(rockSprites[UnityEngine.Random.Range(0, rockSprites.Length)]);
            }
            _rockViews.Add(rockView);
        }
        _mapReady = true;
        RefreshMap();
    }

    void RefreshMap()
    {
        if (!(MapScale > 0f)) {
            return;
        }
        PlaceIsland(_island, IslandRect);
        PlaceIsland(_lighthouse, LighthouseRect);
        for (var i = 0; i < _rocks.Count; i++) {
            Place(_rockViews[i], new Vector2(_rocks[i].x, _rocks[i].y), _rocks[i].z * 2f);
        }
    }

    /// <summary>
    /// Size is the sprite's pixel size times 3 in map units, or a 74-unit square without a sprite.
    /// </summary>
    Rect IslandBounds(Sprite sprite, bool top)
    {
        var size = sprite != null ? sprite.rect.size * 3f : new Vector2(74f, 74f);
        var bounds = MapBounds;
        return new Rect(new Vector2(bounds.center.x - size.x * 0.5f, top ? bounds.yMin : bounds.yMax - size.y), size);
    }

    void PlaceIsland(VisualElement visual, Rect bounds)
    {
        Place(visual, bounds.center);
        visual.style.width = bounds.width * MapScale;
        visual.style.height = bounds.height * MapScale;
    }

    /// <summary>
    /// Physics shape points are in units relative to the pivot. They are converted to sprite
    /// pixels, then to 0..1 of the sprite rect with y flipped to point down. A sprite without
    /// shapes falls back to the full unit square.
    /// </summary>
    static void ReadContours(Sprite sprite, List<Vector2[]> contours)
    {
        contours.Clear();
        if (sprite == null) {
            return;
        }
        var points = new List<Vector2>();
        for (var shape = 0; shape < sprite.GetPhysicsShapeCount(); shape++) {
            sprite.GetPhysicsShape(shape, points);
            var contour = new Vector2[points.Count];
            for (var i = 0; i < points.Count; i++) {
                var pixel = points[i] * sprite.pixelsPerUnit + sprite.pivot;
                contour[i] = new Vector2(pixel.x / sprite.rect.width, 1f - pixel.y / sprite.rect.height);
            }
            contours.Add(contour);
        }
        if (contours.Count == 0) {
            contours.Add(new[] { Vector2.zero, Vector2.right, Vector2.one, Vector2.up });
        }
    }

    /// <summary>
    /// Returns true if the point lies within margin of any contour edge, or inside any contour by
    /// the even-odd crossing rule.
    /// </summary>
    static bool TouchesIsland(Vector2 point, Rect bounds, List<Vector2[]> contours, float margin)
    {
        foreach (var contour in contours) {
            var inside = false;
            // j trails i, so each vertex pairs with the previous one, and the first pairs with the
            // last.
            for (int i = 0, j = contour.Length - 1; i < contour.Length; j = i++) {
                var start = bounds.position + Vector2.Scale(contour[j], bounds.size);
                var end = bounds.position + Vector2.Scale(contour[i], bounds.size);
                var edge = end - start;
                // Projects the point onto the segment; the Max guard avoids dividing by zero when
                // two vertices coincide.
                float t = Mathf.Clamp01(Vector2.Dot(point - start, edge) / Mathf.Max(edge.sqrMagnitude, 0.0001f));
                if ((point - start - edge * t).sqrMagnitude <= margin * margin) {
                    return true;
                }
                // The division is reached only when the edge straddles the point's y, so start.y
                // and end.y differ.
                if ((start.y > point.y) != (end.y > point.y)
                    && point.x < (end.x - start.x) * (point.y - start.y) / (end.y - start.y) + start.x) {
                    inside = !inside;
                }
            }
            if (inside) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Must mirror UnregisterCallbacks; OnEnable calls it only after setup succeeded.
    /// </summary>
    void RegisterCallbacks()
    {
        if (lighthouseEnergy != null) {
            lighthouseEnergy.OnEnergyChanged += OnLightEnergyChanged;
        }
        AudioSettingsMenu.VisibilityChanged += OnSettingsVisibilityChanged;
        AudioSettingsMenu.EscapeRequested += OnEscapeRequested;
        _sea.RegisterCallback<PointerMoveEvent>(OnPointerMove);
        _sea.RegisterCallback<GeometryChangedEvent>(OnSeaGeometryChanged);
        _restart.clicked += OnRestartButtonClicked;
    }

    /// <summary>
    /// Null checks cover a setup that failed before the elements were found.
    /// </summary>
    void UnregisterCallbacks()
    {
        if (lighthouseEnergy != null) {
            lighthouseEnergy.OnEnergyChanged -= OnLightEnergyChanged;
        }
        AudioSettingsMenu.VisibilityChanged -= OnSettingsVisibilityChanged;
        AudioSettingsMenu.EscapeRequested -= OnEscapeRequested;
        if (_sea != null) {
            _sea.UnregisterCallback<PointerMoveEvent>(OnPointerMove);
            _sea.UnregisterCallback<GeometryChangedEvent>(OnSeaGeometryChanged);
        }
        if (_restart != null) {
            _restart.clicked -= OnRestartButtonClicked;
        }
    }

    void OnRestartButtonClicked()
    {
        StartGame();
    }

    void OnSettingsVisibilityChanged(bool open)
    {
        if (open) {
            Close();
        }
    }

    /// <summary>
    /// Returns true when the escape press was used to close this window.
    /// </summary>
    bool OnEscapeRequested()
    {
        if (!IsOpen) {
            return false;
        }
        Close();
        return true;
    }

    /// <summary>
    /// Resizing changes MapScale and MapOffset, so every placed element and the light are
    /// recomputed.
    /// </summary>
    void OnSeaGeometryChanged(GeometryChangedEvent evt)
    {
        _lightDirty = true;
        if (_root == null) {
            return;
        }
        RefreshMap();
        Refresh();
    }

    void OnPointerMove(PointerMoveEvent evt)
    {
        if (!IsOpen || !IsRunning || _sea.contentRect.width <= 0f || _sea.contentRect.height <= 0f) {
            return;
        }
        // Converts the pointer from panel space to sea-local space, removes the content origin and
        // map offset, divides by the scale, then clamps to the visible bounds.
        var local = (_sea.WorldToLocal((Vector2)evt.position) - _sea.contentRect.position - MapOffset) / MapScale;
        var bounds = MapBounds;
        _aim = new Vector2(Mathf.Clamp(local.x, bounds.xMin, bounds.xMax), Mathf.Clamp(local.y, bounds.yMin, bounds.yMax));
        // Redraws the light immediately rather than waiting for the next Refresh.
        RefreshLight();
    }

    /// <summary>
    /// Nulling _root turns the public methods into no-ops until the next OnEnable rebuilds the
    /// visuals.
    /// </summary>
    void OnDisable()
    {
        ClearEvacuationWait();
        foreach (var ship in _ships) {
            StopBlink(ship);
        }
        Close();
        IsRunning = false;
        ClearExplosions();
        UnregisterCallbacks();
        _root = null;
    }

    /// <summary>
    /// Sound and shake happen only while visible, but the explosion element is still created. It is
    /// 112 units wide and mirrored for left-moving ships. The tween feeds elapsed time from 0 to
    /// Duration into SetFrame.
    /// </summary>
    void SpawnExplosion(Vector2 position, bool movingLeft)
    {
        if (IsOpen) {
            MusicSystem.PlaySfx(SoundId.Explosion, false);
            ShakeMap();
        }
        if (!explosionTemplate) {
            return;
        }
        var visual = InstantiateVisual(explosionTemplate);
        Place(visual, position, 112f);
        visual.style.scale = new Scale(new Vector2(movingLeft ? -1f : 1f, 1f));
        var blast = new ShipBlast(visual, ShipBlast.PickVariant((float)_explosionRandom.NextDouble()));
        float time = 0f;
        var tween = DOTween.To(() => time, value => {
                time = value;
                blast.SetFrame(time);
            }, blast.Duration, blast.Duration)
            .SetEase(Ease.Linear)
            .SetTarget(visual)
            .OnComplete(() => {
                _explosions.Remove(visual);
                visual.RemoveFromHierarchy();
            });
        _explosions.Add(visual, tween);
    }

    /// <summary>
    /// Only one shake runs at a time, lasting 0.28 s. Amplitude is 9 px times strength with
    /// quadratic decay, giving three x-cycles and two y-cycles at 0.55 height. The camera moves by
    /// the same offset converted to world units; with size 5 and 1000 px, each pixel equals 0.01.
    /// </summary>
    void ShakeMap()
    {
        float strength = AudioSettingsMenu.CameraShakeStrength;
        if (!AudioSettingsMenu.CameraShakeEnabled || strength <= 0f || _mapShake != null) {
            return;
        }
        float amplitude = 9f * strength;
        float elapsed = 0f;
        _mapShake = DOTween.To(() => elapsed, time => {
                elapsed = time;
                float progress = time / 0.28f;
                float decay = amplitude * (1f - progress) * (1f - progress);
                float offsetX = Mathf.Sin(progress * 6f * Mathf.PI) * decay;
                float offsetY = Mathf.Sin(progress * 4f * Mathf.PI) * decay * 0.55f;
                _sea.style.translate = new Translate(offsetX, offsetY);
                if (sceneCamera && sceneCamera.pixelHeight > 0) {
                    float worldPerPixel = 2f * sceneCamera.orthographicSize / sceneCamera.pixelHeight;
                    SetCameraShakeOffset((-sceneCamera.transform.right * offsetX + sceneCamera.transform.up * offsetY) * worldPerPixel);
                }
            }, 0.28f, 0.28f)
            .SetEase(Ease.Linear)
            .OnComplete(StopMapShake);
    }

    /// <summary>
    /// The field is cleared before Kill, so any further call returns at the null check.
    /// </summary>
    void StopMapShake()
    {
        if (_mapShake == null) {
            return;
        }
        var shake = _mapShake;
        _mapShake = null;
        shake.Kill();
        _sea.style.translate = new StyleTranslate(StyleKeyword.Null);
        SetCameraShakeOffset(Vector3.zero);
    }

    /// <summary>
    /// Applies only the change from the previous offset, so passing zero returns the camera to
    /// where it was before the shake. For example, going from 0.05 to 0.02 moves it by -0.03.
    /// </summary>
    void SetCameraShakeOffset(Vector3 offset)
    {
        if (sceneCamera) {
            sceneCamera.transform.position += offset - _cameraShakeOffset;
        }
        _cameraShakeOffset = offset;
    }

    void ClearExplosions()
    {
        foreach (var pair in _explosions) {
            pair.Value.Kill();
            pair.Key.RemoveFromHierarchy();
        }
        _explosions.Clear();
    }

    /// <summary>
    /// The template must contain an element named "visual". Its style sheets are copied because the
    /// element is detached from the clone, and picking is disabled so pointer moves reach the sea.
    /// </summary>
    VisualElement InstantiateVisual(VisualTreeAsset template)
    {
        var clone = template.CloneTree();
        var visual = clone.Q("visual");
        for (var i = 0; i < clone.styleSheets.count; i++) {
            visual.styleSheets.Add(clone.styleSheets[i]);
        }
        visual.RemoveFromHierarchy();
        visual.pickingMode = PickingMode.Ignore;
        visual.Query().ForEach(element => element.pickingMode = PickingMode.Ignore);
        _sea.Add(visual);
        return visual;
    }

    /// <summary>
    /// Sets left and top to the mapped point; a positive diameter also sets a square size scaled to
    /// pixels.
    /// </summary>
    void Place(VisualElement visual, Vector2 position, float diameter = 0f)
    {
        visual.style.left = MapOffset.x + position.x * MapScale;
        visual.style.top = MapOffset.y + position.y * MapScale;
        if (diameter <= 0f) {
            return;
        }
        visual.style.width = diameter * MapScale;
        visual.style.height = diameter * MapScale;
    }

    /// <summary>
    /// Mutable per-ship state; position is in map units, and remaining counts down only while the
    /// ship is idle.
    /// </summary>
    sealed class Ship
    {
        public VisualElement view;
        public VisualElement body;
        public VisualElement waitingBar;
        public VisualElement waitingFill;
        public Tween blink;
        public Vector2 position;
        public bool government;
        public bool following;
        public bool movingLeft;
        public float remaining;
        public Vector2 size;
    }
}
