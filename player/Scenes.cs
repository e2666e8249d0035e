/*
 * Builds scenes from code: Make, Template and Blank create objects, and Fill uses reflection to
 * give each still-null public GameObject or Component field a blank object named after the field.
 * Objects meant as prefabs go under the inactive Templates root, and while a Register build runs,
 * parentless objects go under the inactive building holder. BuildDialogs makes a template for each
 * entry in the dialogs table, keeps only those the scene shows, runs its setup and then Fill, and
 * hands the survivors to a DialogsSupervisor. Setup lambdas set the fields Fill could not guess
 * (button types, bars, cells, tips) before Fill fills the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Object = UnityEngine.Object;

// What Unity's scene files and prefabs would hold: objects, components and their public fields.
public static class Scenes
{
	/// <summary>
	/// Root for all templates; kept inactive so objects under it do not wake. Unity's == makes it
	/// test null once destroyed, and it is then made again.
	/// </summary>
	public static GameObject Templates;
	/// <summary>
	/// Non-null only during a Register build; Make uses it as the default parent.
	/// </summary>
	static GameObject building;
	/// <summary>
	/// Shared by every blank, created on the first Art call.
	/// </summary>
	static Sprite art;

	// A scene builder runs with its roots held inactive; they wake together once the scene is whole, as a loaded scene does.
	public static void Register(string name, Action build)
	{
		// The lambda sets up the holder, runs the builder, then frees the holder's children.
		Application.RegisterScene(name, () => {
			building = new GameObject("building");
			// Made inactive before build runs, so components added beneath it do not wake until
			// they are moved out.
			building.SetActive(false);
			build();
			// Cleared before the roots are moved out, so anything their components create while
			// waking is not put under the holder about to go.
			GameObject holder = building;
			building = null;
			foreach (Transform t in holder.transform) t.SetParent(null, true);
			// Object.Destroy takes effect at the end of the frame.
			Object.Destroy(holder);
		});
	}

	/// <summary>
	/// A null parent falls back to building, and outside a build to the scene root. Components are
	/// added in the order given, so a RectTransform listed first replaces the Transform before
	/// later components are added.
	/// </summary>
	public static GameObject Make(string name, GameObject parent, params Type[] components)
	{
		GameObject go = new GameObject(name);
		GameObject p = parent ?? building;
		if (p != null) go.transform.SetParent(p.transform, false);
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}

	/// <summary>
	/// Creates the inactive Templates root on first use.
	/// </summary>
	public static GameObject Template(string name, params Type[] components)
	{
		if (Templates == null) {
			Templates = new GameObject("Templates");
			Templates.SetActive(false);
		}
		return Make(name, Templates, components);
	}

	// Missing art: a blank sprite.
	public static Sprite Art()
	{
		// A 120 by 120 texture with a centered pivot, cached in art.
		return art ??= Sprite.Create(new Texture2D(120, 120), new Rect(0, 0, 120, 120), new Vector2(0.5f, 0.5f));
	}

	public static GameObject Blank(string name, GameObject parent)
	{
		// A null parent makes the blank a template rather than a scene object.
		GameObject go = parent == null ? Template(name) : Make(name, parent);
		go.AddComponent<SpriteRenderer>().sprite = Art();
		return go;
	}

	// Still-null public GameObject/Transform/Component fields get blank children named after the field
	// (fields named ...Prefab get a blank template); added game components are filled in turn.
	public static T Fill<T>(T component) where T : Component
	{
		// Only public instance fields are visited; private and static ones are left alone.
		foreach (FieldInfo f in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
			Type t = f.FieldType;
			// && binds before ||, so a field is skipped when its type is neither GameObject nor a
			// Component, when the type is abstract, or when it already holds a live Unity object.
			// For example, a Transform field that is null gets filled, and a string field is
			// skipped.
			if (t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t) || t.IsAbstract || f.GetValue(component) as Object != null)
				continue;
			// Case-insensitive, so both closeButtonPrefab and shildprefab count as prefab fields.
			bool prefab = f.Name.EndsWith("prefab", StringComparison.OrdinalIgnoreCase);
			if (t == typeof(GameObject)) {
				// A GameObject field gets a blank: a child of the component's object, or a
				// template when the field is a prefab field.
				f.SetValue(component, Blank(f.Name, prefab ? null : component.gameObject));
				continue;
			}
			// A component field gets a new object named after the field, holding that component
			// type.
			Component c = (prefab ? Template(f.Name) : Make(f.Name, component.gameObject)).AddComponent(t);
			f.SetValue(component, c);
			// Recursion covers only MonoBehaviours from assemblies other than the one that defines
			// UnityEngine.Object, so game components get filled in turn and engine ones do not.
			if (c is MonoBehaviour && t.Assembly != typeof(Object).Assembly)
				Fill(c);
		}
		return component;
	}

	public static T Filled<T>(string name, GameObject parent) where T : Component
	{
		// A null parent makes the result a template.
		return Fill((parent == null ? Template(name, typeof(T)) : Make(name, parent, typeof(T))).GetComponent<T>());
	}

	// A button: ControlButtonManager answering its owner's callback with `type` (a prefab under Templates when parent is null).
	public static GameObject Btn(string name, string type, GameObject parent = null)
	{
		// Filled gives the button its four state children, which start inactive here.
		ControlButtonManager b = Filled<ControlButtonManager>(name, parent);
		b.type = type;
		Hide(b.HoverButton, b.ClickedButton, b.DisabledButton, b.SelectedButton);
		return b.gameObject;
	}

	// A uGUI button whose persistent onClick calls target.method(argument).
	public static Button OnClick(GameObject go, MonoBehaviour target, string method, string argument = null)
	{
		Button b = go.AddComponent<Button>();
		b.clickTarget = target;
		b.clickMethod = method;
		b.clickArgument = argument;
		return b;
	}

	public static Button UIButton(string name, GameObject parent, MonoBehaviour target, string method, string argument = null)
	{
		return OnClick(Make(name, parent), target, method, argument);
	}

	public static T[] Many<T>(GameObject parent, string name, int n) where T : Component
	{
		return Enumerable.Range(0, n).Select(i => Make(name + i, parent, typeof(T)).GetComponent<T>()).ToArray();
	}

	public static GameObject[] Blanks(GameObject parent, string name, int n)
	{
		// Names are the base plus an index, for example star0, star1 and star2 for ("star", 3).
		return Enumerable.Range(0, n).Select(i => Blank(name + i, parent)).ToArray();
	}

	// The label and the circle sit on the background that Hide() turns off.
	public static GameObject Checker()
	{
		CommunicationIndicator c = Filled<CommunicationIndicator>("commChecker", null);
		// Both go under bg with local positions kept.
		c.label.transform.SetParent(c.bg.transform, false);
		c.circle.SetParent(c.bg.transform, false);
		return c.gameObject;
	}

	static GameObject Alert()
	{
		return Filled<AlertPaymentPanel>("alertPaymentPanel", null).gameObject;
	}

	static GameObject TargetShild()
	{
		return Filled<TargetShild>("targetShild", null).gameObject;
	}

	static void Powerups(GameObject parent, out GameObject[] items, out string[] ids)
	{
		// The items follow the order of the keys, so items[i] belongs to ids[i].
		ids = GLOBALS.powerupMeta.Keys.ToArray();
		items = ids.Select(id => Blank(id, parent)).ToArray();
	}

	static ShildPanel Panel<P, S>(GameObject dialog) where P : ShildPanel where S : Shild
	{
		// The panel is a child of the dialog, and its shild prefab is a filled template.
		P panel = Make("shildPanel", dialog, typeof(P)).GetComponent<P>();
		panel.shildPrefab = Filled<S>("shild", null).gameObject;
		return panel;
	}

	static void Selector(ScrolledSelector d, string action)
	{
		// These four prefabs are what the three selector dialogs set up.
		d.closeButtonPrefab = Btn("close", "escape");
		d.selectAllButtonPrefab = Btn("selectAll", "selectAll");
		d.actionButtonPrefab = Btn(action, action);
		d.commCheckerPrefab = Checker();
	}

	static FeedbackBar Bar(string name, GameObject parent)
	{
		// spotPrefab and height are set before Fill, so Fill leaves them. Fill then creates
		// endPoint, which is placed 2 units along x.
		FeedbackBar bar = Make(name, parent, typeof(FeedbackBar)).GetComponent<FeedbackBar>();
		bar.spotPrefab = Filled<FeedbackBarSpot>("spot", null).gameObject;
		bar.height = 0.4f;
		Fill(bar);
		bar.endPoint.localPosition = new Vector3(2f, 0f, 0f);
		return bar;
	}

	static void Hide(params GameObject[] objects)
	{
		foreach (GameObject go in objects) go.SetActive(false);
	}

	static (Type type, Action<Component> setup) D<T>(Action<T> setup) where T : Component
	{
		// Pairs the dialog type with its setup; the cast to T holds because BuildDialogs passes
		// the component it got for that same type.
		return (typeof(T), c => setup((T)c));
	}

	// Every dialog prefab: the button types its actions or ButtonClicked expect, and the parts its code reads.
	static readonly (Type type, Action<Component> setup)[] dialogs = {
		D<DialogStartLevel>(d => {
			d.closeButtonPrefab = Btn("close", "escape");
			d.playButtonPrefab = Btn("play", "play");
			d.CheckButtonPrefab = Btn("checker", "checker");
			d.targetShildPrefab = TargetShild();
			// Fill runs inside the setup because the stars and EveryPlayStuff must exist before
			// they are hidden or reparented; the later Fill in BuildDialogs then finds them set.
			Fill(d);
			Hide(d.star1, d.star2, d.star3);
			// Moved under EveryPlayStuff so they turn off with it.
			d.RecordTriangle.transform.SetParent(d.EveryPlayStuff.transform, false);
			d.checkerButtonPlace.SetParent(d.EveryPlayStuff.transform, false);
		}),
		D<DialogCompleted>(d => {
			d.closeButtonPrefab = Btn("close", "escape");
			d.nextButtonPrefab = Btn("next", "next");
			d.shareButtonPrefab = Btn("share", "share");
			// The bars are made before Fill so their spot prefab, height and end point are set
			// instead of being plain blanks.
			d.difficultyBar = Bar("difficultyBar", d.gameObject);
			d.interestBar = Bar("interestBar", d.gameObject);
			Fill(d);
			Hide(d.star1, d.star2, d.star3);
		}),
		D<DialogOutOfMoves>(d => {
			d.closeButtonPrefab = Btn("close", "escape");
			d.playOnButtonPrefab = Btn("playOn", "playOn");
			d.giveUpButtonPrefab = Btn("giveUp", "giveUp");
			d.continueButtonPrefab = Btn("continue", "continue");
			d.targetShildPrefab = TargetShild();
			d.alertPaymentPanelPrefab = Alert();
		}),
		D<DialogLevelFailed>(d => {
			d.closeButtonPrefab = Btn("close", "escape");
			d.playAgainButtonPrefab = Btn("playAgain", "playAgain");
			d.continueButtonPrefab = Btn("continue", "continue");
		}),
		D<DialogQuit>(d => {
			d.closeButtonPrefab = Btn("close", "escape");
			d.playOnButtonPrefab = Btn("playOn", "playOn");
			d.quitButtonPrefab = Btn("quit", "quit");
		}),
		D<DialogBomb>(d => {
			d.closeButtonPrefab = Btn("close", "escape");
			d.buyButtonPrefab = Btn("buy", "buy");
			d.giveUpButtonPrefab = Btn("giveUp", "giveUp");
			d.continueButtonPrefab = Btn("continue", "continue");
			d.commCheckerPrefab = Checker();
			d.alertPaymentPanelPrefab = Alert();
		}),
		D<DialogExtraHeart>(d => {
			d.closeButtonPrefab = Btn("close", "escape");
			d.sendButtonPrefab = Btn("acceptLive", "acceptLive");
			// The continue button answers with "close".
			d.continueButtonPrefab = Btn("continue", "close");
		}),
		D<DialogExtraHeart2>(d => {
			d.closeButtonPrefab = Btn("close", "escape");
			// The got-it button answers with "quit".
			d.gotItButtonPrefab = Btn("gotIt", "quit");
		}),
		D<DialogGetMoreLives>(d => {
			d.closeButtonPrefab = Btn("close", "escape");
			d.buyButtonPrefab = Btn("buy", "buy");
			d.continueButtonPrefab = Btn("continue", "continue");
			d.askFriendsButtonPrefab = Btn("askFriends", "askFriends");
			d.commCheckerPrefab = Checker();
			d.alertPaymentPanelPrefab = Alert();
			// The field takes the object of a filled HProgressMeter.
			d.progressBar = Filled<HProgressMeter>("progressBar", d.gameObject).gameObject;
		}),
		D<DialogNextEpisodePass>(d => {
			d.closeButtonPrefab = Btn("close", "escape");
			d.askFriendsPrefab = Btn("askFriends", "askFriends");
			d.buyPrefab = Btn("buy", "buy");
			d.continuePrefab = Btn("continue", "continue");
			d.quitPrefab = Btn("quit", "quit");
			d.commCheckerPrefab = Checker();
			d.alertPaymentPanelPrefab = Alert();
			GameObject go = d.gameObject;
			// Each of these six arrays holds three blanks named with their index.
			d.BurrelFull = Blanks(go, "BurrelFull", 3);
			d.BurrelStar = Blanks(go, "BurrelStar", 3);
			d.BurrelEmpty = Blanks(go, "BurrelEmpty", 3);
			d.PhotoStub = Blanks(go, "PhotoStub", 3);
			d.StarFull = Blanks(go, "StarFull", 3);
			d.StarEmpty = Blanks(go, "StarEmpty", 3);
			d.labels = Many<TextMeshPro>(go, "label", 3);
		}),
		D<DialogLottery>(d => {
			d.closeButtonPrefab = Btn("close", "escape");
			d.buyPrefab = Btn("buy", "buy");
			d.spinPrefab = Btn("spin", "spin");
			d.quitPrefab = Btn("quit", "quit");
			d.commCheckerPrefab = Checker();
			d.alertPaymentPanelPrefab = Alert();
			LotoRoller roller = Make("lotoRoller", d.gameObject, typeof(LotoRoller)).GetComponent<LotoRoller>();
			roller.width = 0.6f;
			// One cell per power-up id, with "jackpot" last: two ids give three cells.
			roller.cells = GLOBALS.powerupMeta.Keys.Append("jackpot").Select(id => {
				LotoCell cell = Filled<LotoCell>("cell_" + id, null);
				cell.powerupId = id;
				return cell.gameObject;
			}).ToArray();
			// The cells are set first, so Fill only fills the roller's other fields.
			d.lotoRoller = Fill(roller);
		}),
		D<DialogAskForLives>(d => {
			Selector(d, "send");
			d.shildPanel = Panel<FSpanel, Shild>(d.gameObject);
		}),
		D<DialogAskForPass>(d => {
			Selector(d, "send");
			d.shildPanel = Panel<FSpanel, Shild>(d.gameObject);
		}),
		D<DialogRequests>(d => {
			Selector(d, "accept");
			d.shildPanel = Panel<REQpanel, REQshild>(d.gameObject);
		}),
		D<DialogPaymentInBeta>(d => UIButton("continue", d.gameObject, d, "buttonClick", "continue")),
		D<DialogUnderContruction>(d => {
			UIButton("visit", d.gameObject, d, "buttonClick", "visit");
			UIButton("escape", d.gameObject, d, "buttonClick", "escape");
		}),
		D<DialogRecordingUnlock>(d => UIButton("continue", d.gameObject, d, "buttonClick", "continue")),
		D<DialogExternalNote>(d => {
			// Each button calls buttonListener with its own name.
			d.button0 = UIButton("button0", d.gameObject, d, "buttonListener", "button0");
			d.button1 = UIButton("button1", d.gameObject, d, "buttonListener", "button1");
			d.button2 = UIButton("button2", d.gameObject, d, "buttonListener", "button2");
			// Text k goes on button k.
			d.button1Text0 = Make("button1Text0", d.button0.gameObject).AddComponent<TextMeshProUGUI>();
			d.button1Text1 = Make("button1Text1", d.button1.gameObject).AddComponent<TextMeshProUGUI>();
			d.button1Text2 = Make("button1Text2", d.button2.gameObject).AddComponent<TextMeshProUGUI>();
			d.picture = Make("picture", d.gameObject, typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>();
			UIButton("escape", d.gameObject, d, "buttonClick", "escape");
		}),
		D<DialogDailySendingLives>(d => {
			UIButton("continue", d.gameObject, d, "buttonClick", "continue");
			UIButton("close", d.gameObject, d, "buttonClick", "close");
		}),
		D<DialogDisabledPowerup>(d => {
			d.button0 = UIButton("quit", d.gameObject, d, "buttonListener", "quit");
			UIButton("escape", d.gameObject, d, "buttonListener", "escape");
			Powerups(d.gameObject, out d.powerupItems, out d.powerupIds);
		}),
		D<DialogBuyPowerup>(d => {
			d.button0 = UIButton("buy", d.gameObject, d, "buttonClick", "buy");
			UIButton("escape", d.gameObject, d, "buttonClick", "escape");
			PowerupPriceShild shild = Filled<PowerupPriceShild>("priceShild", null);
			// The shild's select button calls panelIsClicked.
			UIButton("select", shild.gameObject, shild, "panelIsClicked");
			d.SelectShildPrefab = shild.gameObject;
			Powerups(d.gameObject, out d.powerupItems, out d.powerupIds);
		}),
		D<HelpDialogActualTip>(d => {
			UIButton("gotIt", d.gameObject, d, "buttonClick", "gotIt");
			// Every tip id in any of Session.tips' lists, once each: lists {a, b} and {b, c} give
			// templates for a, b and c, with titles a_text, b_text and c_text.
			d.tips = Session.tips.Values.SelectMany(ids => ids).Distinct().Select(id => {
				HelpMeta tip = Template("tip_" + id, typeof(HelpMeta)).GetComponent<HelpMeta>();
				tip.id = id;
				tip.title = id + "_text";
				Blank("picture", tip.gameObject);
				return tip;
			}).ToArray();
		}),
	};

	static bool OnScene(Component dialog, string sceneName)
	{
		// Reads the dialog's non-public dconf field by reflection; its onScene list names the
		// scenes the dialog belongs to.
		FieldInfo f = dialog.GetType().GetField("dconf", BindingFlags.Instance | BindingFlags.NonPublic);
		List<string> onScene = ((DialogConfData)f.GetValue(dialog)).onScene;
		// On the map scene, a dialog passes when its list has the scene name or "map"; elsewhere,
		// "level" plays that part.
		bool map = sceneName == Session.mapSceneName;
		// The map's hearts and points ask for more lives; the level's get-more-lives dialog asks friends.
		return onScene.Contains(sceneName) || onScene.Contains(map ? "map" : "level")
			|| (map ? dialog is DialogGetMoreLives : dialog is DialogAskForLives);
	}

	// The DialogsSupervisor with every dialog of the scene, and the parts both scenes share.
	public static void BuildDialogs(string sceneName)
	{
		// Parts both scenes share come first, then the shadow, then the dialogs.
		Make("CommunicationManager", null, typeof(CommunicationManager));
		// One payment manager for the whole run, as its payment system subscribes to the billing events for good.
		if (PaymentManager.GetInstance() == null)
			Object.DontDestroyOnLoad(new GameObject("PaymentManager", typeof(PaymentManager)));
		// This object and CommunicationManager are made fresh each time the scene is built.
		Make("EveryPlayManager", null, typeof(EveryPlayManager));
		// Only non-mobile screens get the canvas manager.
		if (!GLOBALS.IsMobileScreen)
			Make("FBCanvasManager", null, typeof(FBCanvasManager));

		// A fully transparent black sprite, inactive, handed to the supervisor.
		GameObject shadow = Make("shadow", null, typeof(SpriteRenderer), typeof(ShadowManager));
		shadow.GetComponent<SpriteRenderer>().color = new Color(0f, 0f, 0f, 0f);
		shadow.SetActive(false);

		List<GameObject> prefabs = new List<GameObject>();
		foreach (var (type, setup) in dialogs) {
			// Help dialogs get a RectTransform, added before the dialog component; the others keep
			// a plain Transform.
			GameObject go = typeof(HelpDialogManager).IsAssignableFrom(type) ? Template(type.Name, typeof(RectTransform), type) : Template(type.Name, type);
			Component dialog = go.GetComponent(type);
			// DestroyImmediate removes a dialog the scene does not show at once, so it does not
			// stay under Templates.
			if (!OnScene(dialog, sceneName)) {
				Object.DestroyImmediate(go);
				continue;
			}
			// Setup first, so its values stay; Fill then gives blanks to the fields still null.
			setup(dialog);
			Fill(dialog);
			prefabs.Add(go);
		}

		DialogsSupervisor ds = Make("DialogsSupervisor", null, typeof(DialogsSupervisor)).GetComponent<DialogsSupervisor>();
		ds.sceneName = sceneName;
		ds.shadow = shadow;
		// The short note is a filled template.
		ds.shortNotePrefab = Filled<ShortNote>("shortNote", null).gameObject;
		ds.dialogsPrefab = prefabs.ToArray();
	}
}
