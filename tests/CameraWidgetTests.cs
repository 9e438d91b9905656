/*
 * Drives the camera controller, camera target, quality switch and several UI widgets on the host
 * engine, one behaviour per test. Objects come from Make, which fills their fields before the
 * object goes live. Time moves only through Engine.Frame or TestWorld.Frames, whose argument the
 * tests treat as the frame's seconds: a 0.5 s frame at speed 2 moves one unit. Positions and
 * rotations are compared through the two Near overloads. The quality test restores the static
 * quality level and mobile flag it changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Host;
using UnityEngine.UI;
using Xunit;

public class CameraWidgetTests
{
	/// <summary>Builds a component as a scene does: object inactive, component added, fields set, object activated.</summary>
	static T Make<T>(string aName, Action<T> aSetup = null, Transform aParent = null) where T : Component
	{
		GameObject go = new GameObject(aName, typeof(RectTransform));
		// Activating last matters: components added to an inactive object wait for SetActive(true)
		// before Awake and OnEnable, so those see what aSetup wrote and the parent set below.
		go.SetActive(false);
		if (aParent != null)
		{
			// false keeps the object's local values instead of its world pose, so its local
			// position stays as made.
			go.transform.SetParent(aParent, false);
		}
		T c = go.AddComponent<T>();
		aSetup?.Invoke(c);
		go.SetActive(true);
		return c;
	}

	static CameraController Camera()
	{
		// The Camera component is added in the setup, so it is already there when the controller
		// starts.
		return Make<CameraController>("Main Camera", c => c.gameObject.AddComponent<Camera>());
	}

	static Transform Point(Vector3 aPos, float aYaw = 0f)
	{
		Transform t = new GameObject("Point").transform;
		t.position = aPos;
		// aYaw turns about the vertical axis only; 90 faces +x.
		t.rotation = Quaternion.Euler(0f, aYaw, 0f);
		return t;
	}

	static void Near(Vector3 aExpected, Vector3 aActual)
	{
		// Within a thousandth of a unit, so eased positions checked against hand-worked values
		// pass despite float rounding.
		Assert.True(Vector3.Distance(aExpected, aActual) < 1e-3f, aExpected + " != " + aActual);
	}

	static void Near(Quaternion aExpected, Quaternion aActual)
	{
		// Within a tenth of a degree; the message shows Euler angles, which read more easily than
		// quaternion parts.
		Assert.True(Quaternion.Angle(aExpected, aActual) < 0.1f, aExpected.eulerAngles + " != " + aActual.eulerAngles);
	}

	[Fact]
	public void CameraMoveToReachesTheDestinationAlongItsCurveThenIdles()
	{
		Engine.Reset();
		CameraController cam = Camera();
		Transform dest = Point(new Vector3(8f, 0f, 0f), 90f);
		// A one-second move from the origin to (8,0,0), ending turned 90 degrees.
		cam.MoveTo(new CamMoveTo(dest, 1f));
		Engine.Frame(0.25f);
		// A quarter of the way in time the camera has covered 0.15625 of the distance, which is
		// 3t²−2t³ at t = 0.25: the move eases in, where constant speed would give 2.
		Near(new Vector3(8f * 0.15625f, 0f, 0f), cam.transform.position);
		Engine.Frame(0.5f);
		// 0.25 + 0.5 + 0.25 adds up to the full second.
		Engine.Frame(0.25f);
		Near(dest.position, cam.transform.position);
		Near(dest.rotation, cam.transform.rotation);
		// Moving the destination after arrival must not pull the camera: once arrived it no longer
		// follows the transform.
		dest.position = Vector3.zero;
		Engine.Frame(0.25f);
		Near(new Vector3(8f, 0f, 0f), cam.transform.position);
	}

	[Fact]
	public void CameraFollowsItsTargetWithinMaxSpeedTurnsTowardItExceptInBirdViewUntilIdle()
	{
		Engine.Reset();
		CameraController cam = Camera();
		Transform target = Point(Vector3.zero);
		Vector3 offset = new Vector3(0f, 5f, -5f);
		// The traced numbers below make 2 the move speed in units per second and 10 the turn speed
		// in degrees per second.
		cam.FollowTarget(new CamFollowTarget(target, offset, 2f, 10f));
		// No frame has run yet: starting to follow puts the camera at target plus offset at once,
		// looking back along the offset.
		Near(offset, cam.transform.position);
		Near(Quaternion.LookRotation(-offset), cam.transform.rotation);
		target.position = new Vector3(10f, 0f, 0f);
		Quaternion before = cam.transform.rotation;
		Engine.Frame(0.5f);
		// The target jumped 10 along x, but half a second at 2 units per second takes the camera
		// only from x 0 to x 1.
		Near(new Vector3(1f, 5f, -5f), cam.transform.position);
		// Half a second at 10 degrees per second gives about 5 degrees toward the moved target.
		Assert.InRange(Quaternion.Angle(before, cam.transform.rotation), 4.9f, 5.1f);
		// 100 frames of 0.5 s are 50 s, ample to cover the remaining 9 units and straighten the
		// view.
		for (int i = 0; i < 100; i++)
		{
			Engine.Frame(0.5f);
		}
		Near(target.position + offset, cam.transform.position);
		Near(Quaternion.LookRotation(-offset), cam.transform.rotation);

		// Bird view is set straight on the field, then the target is sent back to the origin.
		cam.m_IsInBirdView = true;
		before = cam.transform.rotation;
		target.position = Vector3.zero;
		Engine.Frame(0.5f);
		// Still one unit per half second (x 10 to 9), and in bird view the rotation must stay as
		// it was.
		Near(new Vector3(9f, 5f, -5f), cam.transform.position);
		Near(before, cam.transform.rotation);

		// After SetIdle a frame leaves the camera where it stood although the target is 9 units
		// away.
		cam.SetIdle();
		Engine.Frame(0.5f);
		Near(new Vector3(9f, 5f, -5f), cam.transform.position);
		Transform spot = Point(new Vector3(1f, 2f, 3f), 45f);
		// SetTransform copies position and rotation with no frame in between.
		cam.SetTransform(spot);
		Near(spot.position, cam.transform.position);
		Near(spot.rotation, cam.transform.rotation);
	}

	[Fact]
	public void CameraRefusesRequestsOfLowerPriorityThanTheCallersLastOne()
	{
		Engine.Reset();
		CameraController cam = Camera();
		Transform dest = Point(new Vector3(4f, 0f, 0f), 90f);
		// A high-priority move runs to its end over the one-second frame.
		cam.MoveTo(new CamMoveTo(dest, 1f, CAM_PRIORITY.HIGH));
		Engine.Frame(1f);
		Near(dest.position, cam.transform.position);
		Near(dest.rotation, cam.transform.rotation);

		Transform target = Point(Vector3.zero);
		Vector3 offset = new Vector3(0f, 5f, -5f);
		// A medium follow after the finished high move is expected to take effect, snapping the
		// camera to the offset.
		cam.FollowTarget(new CamFollowTarget(target, offset, 2f, 10f), CAM_PRIORITY.MEDIUM);
		// The low move after the medium follow must be ignored, so after a second the camera still
		// sits at the offset.
		cam.MoveToPos(new CamMoveToBase(dest, 1f), CAM_PRIORITY.LOW);
		Engine.Frame(1f);
		Near(offset, cam.transform.position);
		// At high priority the same move is accepted and done within one second.
		cam.MoveToPos(new CamMoveToBase(dest, 1f), CAM_PRIORITY.HIGH);
		Engine.Frame(1f);
		Near(dest.position, cam.transform.position);
		// A null follow request at high priority is expected to bring the camera back to the
		// follow position with no frame run.
		cam.FollowTargetPos(null, CAM_PRIORITY.HIGH);
		Near(offset, cam.transform.position);
	}

	[Fact]
	public void CameraTargetAutoMoveTakesTheCameraOverThePointThenCallsBack()
	{
		// TestWorld.Boot supplies GameManager.Instance, which the target is checked against below.
		TestWorld.Boot(false);
		CameraController cam = Camera();
		CameraTarget target = Make<CameraTarget>("CameraTarget", t => t.m_CameraController = cam);
		// Making the target is enough for it to register as the game manager's camera target.
		Assert.Same(target, GameManager.Instance.CamTarget);
		int arrived = 0;
		// The move to (3,0,1) is expected to take between 0.25 and 0.5 seconds, and the callback
		// to run exactly once.
		target.StartAutoMove(new Vector3(3f, 0f, 1f), () => arrived++);
		Engine.Frame(0.25f);
		Assert.Equal(0, arrived);
		Engine.Frame(0.25f);
		Assert.Equal(1, arrived);
		// In normal view the camera ends 8 above and 6 behind the point: (3,0,1) gives (3,8,-5).
		Near(new Vector3(3f, 8f, -5f), cam.transform.position);
		cam.m_IsInBirdView = true;
		// A null callback must be accepted.
		target.StartAutoMove(new Vector3(-2f, 0f, 0f), null);
		TestWorld.Frames(2, 0.25f);
		// In bird view the camera ends straight over the point, 14 up: (-2,0,0) gives (-2,14,0).
		Near(new Vector3(-2f, 14f, 0f), cam.transform.position);
	}

	[Fact]
	public void CameraQualityDisablesTheListOfTheLevelAndOnMobileAndRestoresThemAsTheLevelRises()
	{
		Engine.Reset();
		// Quality level and mobile flag are static engine state; they are saved here and restored
		// in finally so later tests start from the same values.
		int level = QualitySettings.GetQualityLevel();
		bool mobile = Application.isMobilePlatform;
		try
		{
			// ForceRectTransformToPosition serves only as a MonoBehaviour whose enabled flag can
			// be read; it is given its own transform to hold.
			ForceRectTransformToPosition low = Make<ForceRectTransformToPosition>("Low", f => f.m_RectTransform = (RectTransform)f.transform);
			ForceRectTransformToPosition medium = Make<ForceRectTransformToPosition>("Medium", f => f.m_RectTransform = (RectTransform)f.transform);
			QualitySettings.SetQualityLevel(0);
			// low is listed for low quality only, medium for both low and medium.
			Make<CameraQuality>("Camera", q => { q.m_DeactivateOnLow = new List<MonoBehaviour> { low, medium }; q.m_DeactivateOnMedium = new List<MonoBehaviour> { medium }; });
			Engine.Frame();
			// Level 0 disables everything on the low list, which holds both.
			Assert.Equal((false, false), (low.enabled, medium.enabled));
			QualitySettings.SetQualityLevel(1);
			Engine.Frame();
			// At level 1 only the medium list applies.
			Assert.Equal((true, false), (low.enabled, medium.enabled));
			QualitySettings.SetQualityLevel(2);
			Engine.Frame();
			// At level 2 neither list applies and both are enabled again.
			Assert.Equal((true, true), (low.enabled, medium.enabled));
			Application.isMobilePlatform = true;
			QualitySettings.SetQualityLevel(1);
			Engine.Frame();
			// On mobile, level 1 is expected to disable the low list as well.
			Assert.Equal((false, false), (low.enabled, medium.enabled));
		}
		finally
		{
			QualitySettings.SetQualityLevel(level);
			Application.isMobilePlatform = mobile;
		}
	}

	[Fact]
	public void TutorialCameraFollowsTheMainCamera()
	{
		Engine.Reset();
		// The MainCamera tag is what Camera.main looks for.
		Camera main = Make<Camera>("Main Camera", c => c.gameObject.tag = "MainCamera");
		TutorialCamera tuto = Make<TutorialCamera>("TutorialCamera");
		main.transform.position = new Vector3(1f, 2f, 3f);
		main.transform.rotation = Quaternion.Euler(30f, 60f, 0f);
		// The copy happens on a frame, not when the tutorial camera is made.
		Engine.Frame();
		Near(main.transform.position, tuto.transform.position);
		Near(main.transform.rotation, tuto.transform.rotation);
	}

	[Fact]
	public void KarmaBandsGiveTheLimitsPerDotAndPerPlayerAndTheDotOfAKarma()
	{
		GameOptionKarmaConfiguration bands = new GameOptionKarmaConfiguration { MinMaxKarmas = new List<GameOptionKarmaConfiguration.MinMaxKarma>
		{
			new GameOptionKarmaConfiguration.MinMaxKarma { Min = 0, Max = 40 },
			new GameOptionKarmaConfiguration.MinMaxKarma { Min = 30, Max = 70 },
			new GameOptionKarmaConfiguration.MinMaxKarma { Min = 71, Max = 90 },
		} };
		// Dots count from 1: dot 2 is the second band, 30 to 70.
		Assert.Equal((30, 70), (bands.GetMinKarma(2), bands.GetMaxKarma(2)));
		// Dot 0 and below fall back to the first band, 0 to 40.
		Assert.Equal((0, 40), (bands.GetMinKarma(0), bands.GetMaxKarma(-1)));
		// Dot 4 is past the three bands and throws instead of clamping.
		Assert.Throws<ArgumentOutOfRangeException>(() => bands.GetMinKarma(4));
		// 35 lies in both the first and the second band; the first match wins, so dot 1.
		Assert.Equal((0, 40, 1), (bands.GetMinKarmaByPlayer(35), bands.GetMaxKarmaByPlayer(35), bands.GetDotKarma(35)));
		Assert.Equal((71, 90, 3), (bands.GetMinKarmaByPlayer(80), bands.GetMaxKarmaByPlayer(80), bands.GetDotKarma(80)));
		// 95 is in no band: the limits fall back to 0 and 100 and the dot to the last one, 3.
		Assert.Equal((0, 100, 3), (bands.GetMinKarmaByPlayer(95), bands.GetMaxKarmaByPlayer(95), bands.GetDotKarma(95)));
	}

	[Fact]
	public void ButtonAnimatorSetsTheFlagsFromPointerEventsAndKeepsSelectedAndDisabledAcrossADisable()
	{
		Engine.Reset();
		Animator animator = Make<Animator>("Button");
		ButtonAnimator button = Make<ButtonAnimator>("Anim", b => b.m_Animator = animator);
		PointerEventData e = new PointerEventData();
		button.OnPointerEnter(e);
		button.OnPointerDown(e);
		// Enter then down set both animator flags.
		Assert.Equal((true, true), (animator.GetBool("MouseOver"), animator.GetBool("Pressed")));
		button.OnPointerUp(e);
		Assert.False(animator.GetBool("Pressed"));
		button.OnPointerDown(e);
		button.OnPointerExit(e);
		// Leaving while pressed clears Pressed as well as MouseOver.
		Assert.Equal((false, false), (animator.GetBool("MouseOver"), animator.GetBool("Pressed")));

		button.Selected = true;
		button.Disable();
		button.gameObject.SetActive(false);
		// The flags are wiped while the button is inactive; on re-activation the button must write
		// Selected and Disabled back from its own state.
		animator.SetBool("Selected", false);
		animator.SetBool("Disabled", false);
		button.gameObject.SetActive(true);
		Assert.Equal((true, true), (animator.GetBool("Selected"), animator.GetBool("Disabled")));
		button.Enable();
		button.gameObject.SetActive(false);
		button.gameObject.SetActive(true);
		// After Enable the re-activation writes Disabled as false.
		Assert.False(animator.GetBool("Disabled"));
	}

	[Fact]
	public void SliderToggleButtonFlipsTheSliderOrShakesWhenDeactivated()
	{
		Engine.Reset();
		Slider slider = Make<Slider>("Slider");
		Animator animator = Make<Animator>("SliderAnimator");
		// mSliderAnimator is set by name through ScreenLayouts.SetField.
		SliderToggleButton toggle = Make<SliderToggleButton>("Toggle", t => { t.m_Slider = slider; ScreenLayouts.SetField(t, "mSliderAnimator", animator); });
		// Each call flips the value between 0 and 1, starting from 0.
		toggle.ChangeSliderValue();
		Assert.Equal(1f, slider.value);
		toggle.ChangeSliderValue();
		Assert.Equal(0f, slider.value);
		toggle.Activate(false);
		// Deactivated, the call leaves the value at 0 and sets the Shake flag instead.
		toggle.ChangeSliderValue();
		Assert.Equal(0f, slider.value);
		Assert.True(animator.GetBool("Shake"));
	}

	[Fact]
	public void ForceRectTransformToPositionHoldsThePositionEachFrame()
	{
		Engine.Reset();
		ForceRectTransformToPosition force = Make<ForceRectTransformToPosition>("Forced", f => { f.m_RectTransform = (RectTransform)f.transform; f.m_Position = new Vector3(5f, 6f, 7f); });
		// Moved away directly; one frame must put it back at (5,6,7).
		force.m_RectTransform.anchoredPosition3D = Vector3.zero;
		Engine.Frame();
		Near(new Vector3(5f, 6f, 7f), force.m_RectTransform.anchoredPosition3D);
	}

	[Fact]
	public void LastChatMessageShowsTheLatestMessageAndClosesItsPanelAfterTheDelay()
	{
		Engine.Reset();
		TMPro.TextMeshProUGUI body = Make<TMPro.TextMeshProUGUI>("Body");
		LastChatMessage message = Make<LastChatMessage>("LastChatMessage", m =>
		{
			ScreenLayouts.SetField(m, "m_MessageBody", body);
			ScreenLayouts.SetField(m, "m_Panel", m.gameObject.AddComponent<PanelController>());
			ScreenLayouts.SetField(m, "m_DelayInSeconds", 5f);
		});
		message.gameObject.SetActive(false);
		// Text set while inactive must still reach the body once active.
		message.SetText("hello");
		message.gameObject.SetActive(true);
		Assert.Equal("hello", body.text);
		// 3 s in, a new message restarts the 5 s delay: 4.5 s later (7.5 s in all) the panel is
		// still open, though the first message's time ran out at 5; one more second makes 5.5 s
		// since the restart, and it closes.
		Engine.Frame(3f);
		message.SetText("again");
		Assert.Equal("again", body.text);
		Engine.Frame(4.5f);
		Assert.True(message.gameObject.activeSelf);
		Engine.Frame(1f);
		Assert.False(message.gameObject.activeSelf);
	}

	[Fact]
	public void TutorialBlockerParentingLiftsTheAllowedObjectsToTheTutorialLayerAndPutsThemBack()
	{
		Engine.Reset();
		Transform parent = Make<RectTransform>("Panel");
		Transform tutorial = Make<RectTransform>("TutorialParent");
		Transform blocker = Make<RectTransform>("Blocker");
		blocker.gameObject.SetActive(false);
		Transform button = Make<RectTransform>("Button", null, parent);
		button.localPosition = new Vector3(1f, 2f, 3f);
		TutorialBlockerParenting parenting = Make<TutorialBlockerParenting>("Blocking", p =>
		{
			ScreenLayouts.SetField(p, "m_TutorialBlocker", blocker.gameObject);
			ScreenLayouts.SetField(p, "m_TutorialParent", tutorial.gameObject);
			// -10 is the depth the lifted objects get in the tutorial layer.
			ScreenLayouts.SetField(p, "m_LayerZ", -10f);
		});
		// The second argument is the parent the button is put back under.
		parenting.AddDisplayedElement(button.gameObject, parent.gameObject);
		parenting.EnableTutorial();
		Assert.True(blocker.gameObject.activeSelf);
		Assert.Same(tutorial, button.parent);
		Assert.Equal(-10f, button.localPosition.z);
		parenting.DisableTutorial();
		Assert.False(blocker.gameObject.activeSelf);
		Assert.Same(parent, button.parent);
		// Disabling restores the parent and the full local position, depth included.
		Near(new Vector3(1f, 2f, 3f), button.localPosition);
		// A second round, with an object put first and new depths, restores the new depths.
		Transform first = Make<RectTransform>("First", null, parent).transform;
		first.localPosition = new Vector3(0f, 0f, 7f);
		button.localPosition = new Vector3(1f, 2f, 5f);
		// The true argument is what puts this object first.
		parenting.AddDisplayedElement(first.gameObject, parent.gameObject, true);
		parenting.EnableTutorial();
		parenting.DisableTutorial();
		Assert.Equal((7f, 5f), (first.localPosition.z, button.localPosition.z));
	}

	[Fact]
	public void LayoutElementsMirrorTheirTextWithThePreferredHeightAsMinimum()
	{
		Engine.Reset();
		Text text = Make<Text>("Text", t => t.text = "a\nb");
		// With font size 14, "a\nb" gives preferred height 2 lines × 14 = 28 and width 1 character
		// × 14 × 0.5 = 7; the height appears twice because the constraint's minimum must equal it.
		var preferred = (text.preferredHeight, text.preferredHeight, text.preferredWidth);
		LayoutElementConstraint constraint = Make<LayoutElementConstraint>("Constraint", c => c.m_Target = text);
		Assert.Equal(preferred, (constraint.minHeight, constraint.preferredHeight, constraint.preferredWidth));
		LayoutElementDummy dummy = Make<LayoutElementDummy>("Dummy", d => d.m_Target = text);
		Assert.Equal(preferred, (dummy.minHeight, dummy.preferredHeight, dummy.preferredWidth));
		// Making the dummy hides its target, and hiding the dummy shows the target again.
		Assert.False(text.gameObject.activeSelf);
		dummy.gameObject.SetActive(false);
		Assert.True(text.gameObject.activeSelf);
	}

	[Fact]
	public void ScrollTogglerSwapsPagesOutOfViewToTheirPlaceholdersAsTheScrollMoves()
	{
		Engine.Reset();
		RectTransform viewport = Make<RectTransform>("Viewport");
		// A 150-high window over 400 of content leaves 250 hidden, so a vertical position v moves
		// the content up by (1 − v) × 250.
		viewport.sizeDelta = new Vector2(100f, 150f);
		RectTransform content = Make<RectTransform>("Content", null, viewport);
		content.sizeDelta = new Vector2(100f, 400f);
		List<Text> texts = new List<Text>();
		List<LayoutElementDummy> pages = new List<LayoutElementDummy>();
		for (int i = 0; i < 4; i++)
		{
			Text text = Make<Text>("Page" + i, t => t.text = "page", content);
			// Pages sit 50, 150, 250 and 350 down the content, 100 apart, each with a placeholder
			// at the same spot.
			text.rectTransform.anchoredPosition = new Vector2(0f, -50f - 100f * i);
			texts.Add(text);
			pages.Add(Make<LayoutElementDummy>("Placeholder" + i, d => { d.m_Target = text; d.GetComponent<RectTransform>().anchoredPosition = text.rectTransform.anchoredPosition; }, content));
		}
		ScrollRect scroll = Make<ScrollRect>("Scroll", s => { s.viewport = viewport; s.content = content; });
		ScrollToggler toggler = Make<ScrollToggler>("Toggler", t => t.m_ToggleData = new List<ScrollToggler.ToggleStruct> { new ScrollToggler.ToggleStruct { m_ScrollRect = scroll, m_PagesData = pages } });
		// The toggler is wired to the scroll here; without this listener nothing would react to
		// scrolling.
		scroll.onValueChanged.AddListener(v => toggler.OnScrollValueChanged());
		Func<string> shown = () => string.Concat(texts.ConvertAll(t => t.gameObject.activeSelf ? "T" : "-"));
		// Before any scroll event every page text is hidden, since each placeholder hid its target
		// when made.
		Assert.Equal("----", shown());
		scroll.verticalNormalizedPosition = 1f;
		// v = 1: the content is not moved, the window spans 0 to 150 down, and pages 0 and 1 show.
		Assert.Equal("TT--", shown());
		scroll.verticalNormalizedPosition = 1f - 120f / 250f;
		// v = 1 − 120/250: the content moves up 120, the window spans 120 to 270, and pages 1 and
		// 2 show.
		Assert.Equal("-TT-", shown());
		scroll.verticalNormalizedPosition = 0f;
		// v = 0: the content moves up 250, the window spans 250 to 400, and pages 2 and 3 show.
		Assert.Equal("--TT", shown());
	}
}
