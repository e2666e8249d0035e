/*
 * Builds the level scene in code: a camera, a bowl of three box colliders, the gem pool and item
 * templates, the LevelManager, the top panel with its power-up buttons, the HUD target prefabs,
 * the apply-power-up dialog and the recording panel. The web variant also gets a leaderboard
 * panel. Player.Start registers Build under the level scene's name. Some steps must stay in order:
 * the top panel, with its platformView-tagged progress panel, is made before the HUD. The colour
 * array is also shared by the pool, every gem and the HUD targets, so index i means the same
 * colour in each.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static Scenes;

// The level scene: the bowl with its gems and items, the HUD and top panel, power-ups, recording and dialogs.
public static class LevelScene
{
	/// <summary>
	/// The pool's colour prefabs, the per-colour sprites and the gem targets are all built from
	/// this array in this order, so any reordering must stay the same for all of them.
	/// </summary>
	static readonly string[] colors = { "red", "green", "blue", "orange" };
	/// <summary>
	/// Kinds that get a HUD target prefab of type stage, one each.
	/// </summary>
	static readonly string[] stageTargets = { "tied", "hooded", "fungus", "bomb", "rainbow", "balloon", "hearted" };
	/// <summary>
	/// Children every gem template gets; each is tagged with its own name, and the bomb child later
	/// holds the bomb counter label.
	/// </summary>
	static readonly string[] gemParts = { "tie", "hood", "balloon", "fungus", "label", "cover", "rainbow", "power", "bomb", "super", "gybrid", "rose", "gemBody" };

	public static void Build()
	{
		// The MainCamera tag is what Camera.main finds, and Player maps world points to screen
		// points through Camera.main, so clicks and drags depend on this tag.
		GameObject cam = Make("Main Camera", null, typeof(Camera), typeof(PixelPerfect));
		cam.tag = "MainCamera";
		cam.GetComponent<Camera>().orthographic = true;
		cam.transform.position = new Vector3(1.99f, 2.98f, -10f);

		BuildDialogs(Session.levelSceneName);

		// the bowl: x 0..4.2, open at the top; gems land on the floor
		GameObject bowl = Make("bowl", null);
		// Walls are 0.5 wide and centred at -0.25 and 4.45, so their inner faces are at -0.25 +
		// 0.25 = 0 and 4.45 - 0.25 = 4.2; they are 12 tall around y 5, reaching from -1 to 11.
		Side(bowl, "leftWall", -0.25f, 5f, 0.5f, 12f);
		Side(bowl, "rightWall", 4.45f, 5f, 0.5f, 12f);
		// The floor is 5.2 wide around x 2.1, so it spans -0.5 to 4.7 and runs under both walls;
		// 0.5 tall around -0.25 puts its top face at y 0.
		Side(bowl, "floor", 2.1f, -0.25f, 5.2f, 0.5f);

		GemPool pool = Make("GemPool", null, typeof(GemPool)).GetComponent<GemPool>();
		pool.gemColorNames = colors;
		// one blank sprite a colour, named after it, so that the renderer's stand-in can tell a recoloured gem
		Sprite[] colorArt = colors.Select(c => { Sprite a = Sprite.Create(new Texture2D(120, 120), new Rect(0, 0, 120, 120), new Vector2(0.5f, 0.5f)); a.name = c; return a; }).ToArray();
		// The prefab at index i shows colorArt[i], so prefab, colour name and sprite line up by
		// index.
		pool.gemColorPrefabs = colors.Select((c, i) => { GameObject b = Blank(c, null); b.GetComponent<SpriteRenderer>().sprite = colorArt[i]; return b; }).ToArray();
		// The gem template gets the same sprite array, so a gem and the pool agree on which sprite
		// goes with which colour index.
		pool.gemPrefab = GemPrefab(colorArt);

		ItemManager items = Make("itemZone", null, typeof(ItemManager)).GetComponent<ItemManager>();
		items.gameObject.tag = "itemZone";
		// itemKinds and itemPrefabs are parallel: banana is a falling DropObject with type drop,
		// box an Obstacle, wall a plain Item; the second ItemPrefab argument becomes the item's
		// type.
		items.itemKinds = new[] { "banana", "box", "wall" };
		items.itemPrefabs = new[] {
			ItemPrefab<DropObject>("banana", "drop", typeof(CircleCollider2D)),
			ItemPrefab<Obstacle>("box", "obstacle", typeof(BoxCollider2D)),
			ItemPrefab<Item>("wall", "wall", typeof(BoxCollider2D))
		};

		LevelManager lm = Fill(Make("LevelManager", null, typeof(LevelManager)).GetComponent<LevelManager>());
		// The super power injector starts inactive right after the LevelManager is made.
		lm.superPowerInjector.SetActive(false);

		// the top panel: level, moves, score and targets (platformView), quit, sound, power-ups
		MobileTopPanelManager top = Make("TopPanel", null, typeof(RectTransform), typeof(MobileTopPanelManager)).GetComponent<MobileTopPanelManager>();
		top.progressPanel = Make("progressPanel", top.gameObject);
		ProgressPanel(top.progressPanel);
		top.quitPanel = Make("quitPanel", top.gameObject);
		MobileQuitButton quit = Make("quitButton", top.quitPanel, typeof(MobileQuitButton)).GetComponent<MobileQuitButton>();
		OnClick(quit.gameObject, quit, "QuitButtonPressed");
		top.soundPanel = Make("soundPanel", top.gameObject);
		MobileSoundButton sound = Filled<MobileSoundButton>("soundButton", top.soundPanel);
		OnClick(sound.gameObject, sound, "SwitchButtons");
		top.upperLeftBlock = Make("upperLeftBlock", top.gameObject);
		top.powerupSet = Make("powerupSet", top.upperLeftBlock);
		// a tall phone's power-up bar, shown instead of the left blocks when a power-up is available
		top.powerupMainBlock = Make("powerupMainBlock", top.gameObject);
		top.powerupMainBlock.SetActive(false);
		// Both containers get one MobilePowerUpManager per GLOBALS.powerupMeta key, so every id
		// exists twice, named powerup_<id>; with powerupMainBlock inactive, only the powerupSet
		// copy is active and found by Player's click.
		foreach (GameObject set in new[] { top.powerupSet, top.powerupMainBlock })
			foreach (string id in GLOBALS.powerupMeta.Keys) {
				MobilePowerUpManager p = Make("powerup_" + id, set, typeof(MobilePowerUpManager)).GetComponent<MobilePowerUpManager>();
				p.PowerUpId = id;
				OnClick(p.gameObject, p, "PowerUpClicked");
				Fill(p);
			}
		UIButton("swipe", top.gameObject, top, "swipeButtonClicked");
		Fill(top);

		// after the top panel: HUDManager's Awake looks up the platformView
		HUDManager hud = Make("HUD", null, typeof(HUDManager)).GetComponent<HUDManager>();
		// One target per colour (type gem), one per stage kind (type stage), then the banana drop
		// and the obstacle: 4 + 7 + 2 = 13 prefabs, each a blank named target_<kind>.
		hud.targetPrefabs = colors.Select(c => Target("gem", c)).Concat(stageTargets.Select(s => Target("stage", s)))
			.Append(Target("drop", "banana")).Append(Target("obstacle", "obstacle")).ToList();

		ApplyPowerupManager apply = Make("ApplyPowerup", null, typeof(RectTransform), typeof(CanvasGroup), typeof(ApplyPowerupManager)).GetComponent<ApplyPowerupManager>();
		apply.content = Make("content", apply.gameObject, typeof(RectTransform));
		apply.ApplyButton = UIButton("use", apply.content, apply, "clickedButton", "use").gameObject;
		apply.closeButton = UIButton("closePowerup", apply.content, apply, "clickedButton", "close").gameObject;
		// powerupIds and powerupItems are parallel: the icon at index i, named icon_<id>, belongs
		// to the id at index i, both taken from one enumeration of the same keys.
		apply.powerupIds = GLOBALS.powerupMeta.Keys.ToArray();
		apply.powerupItems = apply.powerupIds.Select(id => Blank("icon_" + id, apply.content)).ToArray();
		apply.descriptionText = Make("descriptionText", apply.content, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
		apply.instructionText = Make("instructionText", apply.content, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
		Fill(apply);

		RecordingPanel rec = Make("RecordingPanel", null, typeof(RecordingPanel)).GetComponent<RecordingPanel>();
		rec.recordingPanel = Make("recordingPanel", rec.gameObject);
		rec.recording = Make("recording", rec.recordingPanel, typeof(Image));
		// All four recording controls call the same ClickingBUtton method and are told apart by
		// the string passed with it.
		OnClick(rec.recording, rec, "ClickingBUtton", "recording");
		rec.record = UIButton("record", rec.recordingPanel, rec, "ClickingBUtton", "record").gameObject;
		rec.pause = UIButton("pause", rec.recordingPanel, rec, "ClickingBUtton", "pause").gameObject;
		rec.stop = UIButton("stop", rec.recordingPanel, rec, "ClickingBUtton", "stop").gameObject;

		Fill(Make("OrangeGuy", null, typeof(OrangeGuy)).GetComponent<OrangeGuy>());

		// Player.Start turns IsMobileScreen off only for --web, so only the web variant gets the
		// leaderboard.
		if (!GLOBALS.IsMobileScreen) {
			LeaderboardPanelManager lb = Make("LeaderboardPanel", null, typeof(LeaderboardPanelManager)).GetComponent<LeaderboardPanelManager>();
			// The shild template holds the three heart and invite button prefabs; the panel keeps
			// its object as shildPrefab.
			LeaderboardShildManager shild = Template("leaderboardShild", typeof(LeaderboardShildManager)).GetComponent<LeaderboardShildManager>();
			shild.uncheckedSendButtonPrefab = Btn("uncheckedSend", "unchecked_send_heart_button");
			shild.checkedSendButtonPrefab = Btn("checkedSend", "checked_send_heart_button");
			shild.uncheckedInviteButtonPrefab = Btn("uncheckedInvite", "unchecked_send_invite_button");
			lb.shildPrefab = Fill(shild).gameObject;
			lb.inviteButtonPrefab = Btn("invite", "invite");
			// World x 6 puts the panel right of the bowl, whose floor ends at 4.7.
			lb.transform.position = new Vector3(6f, 4.5f, 0f);
			// the web level's button back to the map, as LevelManager listens for it
			Btn("mapButton", "", lb.gameObject).GetComponent<ControlButtonManager>().sendMessage = "LevelEscapeClicked";
			Fill(lb);
		}
	}

	/// <summary>
	/// One box-collider child of the bowl, centred at (x, y) with size w by h in world units.
	/// </summary>
	static void Side(GameObject bowl, string name, float x, float y, float w, float h)
	{
		GameObject go = Make(name, bowl, typeof(BoxCollider2D));
		go.transform.position = new Vector3(x, y, 0f);
		go.GetComponent<BoxCollider2D>().size = new Vector2(w, h);
	}

	// Gem with its stage children found by tag, a body per colour goes under gemBody.
	static GameObject GemPrefab(Sprite[] colorArt)
	{
		// The circle collider's radius 0.26 gives a 0.52 diameter, so eight gems side by side take
		// 4.16 of the bowl's 4.2 width.
		GameObject go = Template("gem", typeof(Gem), typeof(TargetMeta), typeof(Rigidbody2D), typeof(CircleCollider2D));
		go.tag = "gem";
		go.GetComponent<CircleCollider2D>().radius = 0.26f;
		// Tags must be set here, before the GetChildWithTag lookup below, or the bomb child is not
		// found.
		foreach (string part in gemParts)
			Blank(part, go).tag = part;
		Gem gem = go.GetComponent<Gem>();
		gem.gemColorNames = colors;
		gem.colorSprite = colorArt;
		// Two explosion templates told apart by their TargetMeta type, direct or round, both with
		// kind red.
		gem.explosionPrefabs = new[] { Meta(Blank("directExplosion", null), "direct", "red"), Meta(Blank("roundExplosion", null), "round", "red") };
		gem.BombCountLabel = Make("bombCount", gameUtils.GetChildWithTag(go, "bomb"), typeof(TextMeshPro), typeof(MeshRenderer)).GetComponent<TextMeshPro>();
		return Fill(gem).gameObject;
	}

	/// <summary>
	/// One item template: a sprite, the component T, a Rigidbody2D and the given collider type,
	/// with its kind and type set.
	/// </summary>
	static GameObject ItemPrefab<T>(string kind, string type, System.Type collider) where T : Item
	{
		GameObject go = Template(kind, typeof(SpriteRenderer), typeof(T), typeof(Rigidbody2D), collider);
		go.GetComponent<SpriteRenderer>().sprite = Art();
		T item = go.GetComponent<T>();
		item.type = type;
		item.kind = kind;
		// Circle items get radius 0.3; box items get a 1.4 by 0.12 bar when the type is wall, else
		// a 0.6 square.
		if (go.GetComponent<CircleCollider2D>() != null)
			go.GetComponent<CircleCollider2D>().radius = 0.3f;
		else
			go.GetComponent<BoxCollider2D>().size = type == "wall" ? new Vector2(1.4f, 0.12f) : new Vector2(0.6f, 0.6f);
		// A wall stays in place: the chained assignment sets both the item's isKinematic flag and
		// its body's to true.
		if (type == "wall")
			item.isKinematic = go.GetComponent<Rigidbody2D>().isKinematic = true;
		if (item is Obstacle obstacle) {
			go.tag = "obstacle";
			// Obstacles get ten children, h0 to h9, each tagged with its own name.
			for (int i = 0; i < 10; i++)
				Blank("h" + i, go).tag = "h" + i;
			Fill(obstacle).selector.SetActive(false);
		}
		return go;
	}

	/// <summary>
	/// Returns the same object it was given, so calls nest, as in Target and the explosion
	/// templates.
	/// </summary>
	static GameObject Meta(GameObject go, string type, string kind)
	{
		TargetMeta meta = go.AddComponent<TargetMeta>();
		meta.type = type;
		meta.kind = kind;
		return go;
	}

	/// <summary>
	/// E.g. Target("gem", "red") gives a blank named target_red with type gem and kind red.
	/// </summary>
	static GameObject Target(string type, string kind)
	{
		return Meta(Blank("target_" + kind, null), type, kind);
	}

	/// <summary>
	/// Builds the platformView panel: six RectTransform children, start1 to start3 and start1empty
	/// to start3empty, plus Blanks for targetCheck with count 2.
	/// </summary>
	static void ProgressPanel(GameObject parent)
	{
		MobileProgressPanel p = Make("platformView", parent, typeof(MobileProgressPanel)).GetComponent<MobileProgressPanel>();
		GameObject go = p.gameObject;
		go.tag = "platformView";
		p.start1 = Make("start1", go, typeof(RectTransform));
		p.start2 = Make("start2", go, typeof(RectTransform));
		p.start3 = Make("start3", go, typeof(RectTransform));
		p.start1empty = Make("start1empty", go, typeof(RectTransform));
		p.start2empty = Make("start2empty", go, typeof(RectTransform));
		p.start3empty = Make("start3empty", go, typeof(RectTransform));
		p.targetCheck = Blanks(go, "targetCheck", 2);
		Fill(p);
	}
}
