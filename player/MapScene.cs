/*
 * Builds the map scene in code from the Scenes helpers: a camera, the dialogs for the map scene,
 * and a MapUI root that holds the map manager, its decor, ticket, upper panel of meters and the
 * friends parts, plus an energy saver. The web flag, true when the screen is not mobile, picks the
 * camera position, the map's components, the point template and whether the friends parts sit on
 * MapUI or on a lower panel. Fields are assigned before Fill(map), so Fill only gives blanks to
 * the ones still null. Objects made without a parent land under the inactive building holder while
 * a Scenes.Register build runs.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Scenes;

// The map scene: the block of 20 level points, its buttons, lives, lottery, friends and dialogs.
public static class MapScene
{
	public static void Build()
	{
		// Every web/mobile choice below reads this one flag.
		bool web = !GLOBALS.IsMobileScreen;
		GameObject cam = Make("Main Camera", null, typeof(Camera), typeof(PixelPerfect));
		cam.tag = "MainCamera";
		cam.GetComponent<Camera>().orthographic = true;
		cam.transform.position = web ? new Vector3(2.1f, 2.71f, -10f) : new Vector3(1.99f, 2.98f, -10f);

		// Only dialogs whose config names the map scene, or "map", are kept, plus
		// DialogGetMoreLives.
		BuildDialogs(Session.mapSceneName);

		GameObject ui = Make("MapUI", null, typeof(RectTransform));
		// Only the mobile map gets a RectTransform and layout components; the web map keeps a
		// plain Transform.
		MapManager map = Make("Map", ui, web ? new[] { typeof(MapManager) }
			: new[] { typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(MobileLayoutChangeDetector), typeof(MapManager) }).GetComponent<MapManager>();
		if (!web) {
			// The cast holds only on mobile, where RectTransform was added first; anchors 0..1
			// with a zero sizeDelta make its rect equal to its parent's.
			RectTransform stretched = (RectTransform)map.transform; // over MapUI, whose rect is the screen's
			stretched.anchorMin = Vector2.zero;
			stretched.anchorMax = Vector2.one;
			stretched.sizeDelta = Vector2.zero;
		}
		// With no parent, Btn puts the buttons under the inactive Templates object, so they serve
		// as prefabs.
		map.leftButtonPrefab = Btn("leftButton", "left");
		map.rightButtonPrefab = Btn("rightButton", "right");
		map.leftButtonPlace = Make("leftButtonPlace", map.gameObject).transform;
		map.leftButtonPlace.position = new Vector3(0.2f, 2.7f, 0f);
		map.rightButtonPlace = Make("rightButtonPlace", map.gameObject).transform;
		map.rightButtonPlace.position = new Vector3(8.9f, 2.7f, 0f);
		// A row template under Templates for the map to lay points out in.
		map.horizontalLayoutGroup = Template("row", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(MobileLayoutChangeDetector));
		map.mapPointPrefab = web ? WebPoint() : MobilePoint();

		DecorConfig decor = Make("decors", ui, typeof(DecorConfig)).GetComponent<DecorConfig>();
		// Null parents make each decor blank a template: 15 oases, 12 lakes and 10 flowers, named
		// with their index.
		decor.oasisPrefab = Enumerable.Range(0, 15).Select(i => Blank("oasis" + i, null)).ToArray();
		decor.lakePrefab = Enumerable.Range(0, 12).Select(i => Blank("lake" + i, null)).ToArray();
		decor.flowerPrefab = Enumerable.Range(0, 10).Select(i => Blank("flower" + i, null)).ToArray();
		map.decors = decor.gameObject;

		// Unlike the decor, the ticket is a live child of MapUI.
		map.Ticket = Blank("Ticket", ui);
		map.Ticket.AddComponent<TicketManager>();
		map.Ticket.transform.position = new Vector3(8.4f, 4.8f, 0f);

		GameObject upper = Make("UpperPanel", ui, typeof(UppperPanelManager));
		upper.transform.position = new Vector3(2f, 5.6f, 0f);
		HeartMeter hearts = Filled<HeartMeter>("HeartMeter", upper);
		hearts.gameObject.AddComponent<zoomer>();
		// The plus child calls PlusClicked on the heart meter, with no argument.
		UIButton("plus", hearts.gameObject, hearts, "PlusClicked");
		Filled<StarMeter>("StarMeter", upper).transform.localPosition = new Vector3(2.5f, 0f, 0f);
		LotoShildManager loto = Filled<LotoShildManager>("LotoShild", upper);
		loto.transform.localPosition = new Vector3(-1.5f, -0.5f, 0f);
		// Parenting with worldPositionStays false keeps their local positions, now relative to
		// LotoPanel, so turning the panel off hides them too.
		foreach (Transform t in new[] { loto.RunningWheeel.transform, loto.StoppedWheel.transform, loto.numLabel.transform })
			t.SetParent(loto.LotoPanel.transform, false);
		MobileSoundButton sound = Filled<MobileSoundButton>("sound", upper);
		sound.transform.localPosition = new Vector3(5f, 0f, 0f);
		OnClick(sound.gameObject, sound, "SwitchButtons");

		// On web the friends parts sit directly on MapUI; on mobile they go under a LowerPanel.
		GameObject social = web ? ui : Make("LowerPanel", ui, typeof(RectTransform), typeof(LowerPanelManager));
		// The bell stays out of requestPanel: MobileFbCommunicator turns that panel off and on again after a login, which would end its counter.
		GameObject requests = social, invites = map.gameObject;
		if (web) {
			// The web communicator gets a login button prefab and a checker template instead of
			// filled children.
			FbCommunicator fb = Make("FbCommunicator", ui, typeof(FbCommunicator)).GetComponent<FbCommunicator>();
			fb.fb_buttonPrefab = Btn("fbLogin", "login");
			fb.checkerPrefab = Checker();
			map.FbCommunicator = fb.gameObject;
		} else {
			MobileFbCommunicator fb = Filled<MobileFbCommunicator>("MobileFbCommunicator", social);
			UIButton("fbLogin", fb.fbButtonPanel, fb, "clicked", "");
			invites = fb.invitePanel;
			map.FbCommunicator = fb.gameObject;
		}
		// The bell goes on the social object, web or mobile.
		RequestCommunicator bell = Filled<RequestCommunicator>("RequestCommunicator", requests);
		bell.transform.localPosition = new Vector3(8.4f, 0.4f, 0f);
		map.RequestCommunicator = bell.gameObject;
		map.invateMap = Btn("inviteFriends", "inviteFriends", invites);
		// Called last so the explicit values above stay; Fill skips fields that are already set.
		Fill(map);

		EnergySaver saver = Make("EnergySaver", null, typeof(EnergySaver)).GetComponent<EnergySaver>();
		saver.MapUI = map.gameObject; // the points only: the meters, sign and bell start their watchers once, and a hidden object ends them
		// A blank sprite child of the saver.
		saver.content = Blank("sleep", saver.gameObject);
	}

	/// <summary>
	/// The mobile point template is a UI object: clicking it calls PointClicked, and it has a
	/// highlight image, stars star0 to star2, then Fill for the rest.
	/// </summary>
	static GameObject MobilePoint()
	{
		GameObject go = Template("point", typeof(RectTransform), typeof(MobileStepPointManager));
		MobileStepPointManager p = go.GetComponent<MobileStepPointManager>();
		OnClick(go, p, "PointClicked");
		p.highlightBg = Make("highlightBg", go, typeof(Image));
		p.activeStars = Blanks(go, "star", 3);
		return Fill(p).gameObject;
	}

	/// <summary>
	/// The web point template has no RectTransform or click button, only its three stars and filled
	/// fields.
	/// </summary>
	static GameObject WebPoint()
	{
		StepPointManager p = Template("point", typeof(StepPointManager)).GetComponent<StepPointManager>();
		p.activeStars = Blanks(p.gameObject, "star", 3);
		return Fill(p).gameObject;
	}
}
