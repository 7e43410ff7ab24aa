/*
 * Checks the shop's list entry and a loaded slime's beads, built as Program builds them. Clicks
 * are sent by invoking onClick and frames by sending Update. Results are read from texts, panel
 * states, prefs and bead transforms.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests {
	/// <summary>
	/// xUnit makes a new instance for each test, so each test saves into its own random temporary
	/// folder.
	/// </summary>
	public ShopTests() {
		Program.SetFolders(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
	}

	static GameObject Find(GameObject button, string name) {
		return GameUtils.FindDeepChild(button, name);
	}

	[Fact]
	public void ListEntryShowsLabelPriceAndStateAndRunsItsActions() {
		var button = Program.BuildListButton();
		var name = SlimeStorage.CreateUserFname("שלום");
		var icon = new Texture2D(2, 2, TextureFormat.ARGB32, false);
		var entry = new SlimeUIElement(name, button, icon, 120);
		Assert.Equal(name, button.name);
		Assert.Same(icon, button.GetComponent<RawImage>().texture);
		// The expected text is the label's letters reversed, the order in which a right-to-left
		// word is shown from left to right.
		Assert.Equal("םולש", Find(button, "SlimeLabel").GetComponent<Text>().text);
		Assert.True(Find(button, "LabelBackground").activeSelf);
		Assert.Equal("120", GameUtils.FindDeepChild(Find(button, "LockedPanel").transform, "PriceText").GetComponent<Text>().text);
		Assert.Equal("120", GameUtils.FindDeepChild(Find(button, "AvailablePanel").transform, "PriceText").GetComponent<Text>().text);

		entry.SetDisplay(30);
		Assert.True(Find(button, "LockedPanel").activeSelf);
		Assert.False(Find(button, "AvailablePanel").activeSelf);
		// 30 credits against a price of 120 fill the slider to 30 / 120 = 0.25.
		Assert.Equal(0.25f, Find(button, "CreditSlider").GetComponent<Slider>().value);
		entry.SetDisplay(120);
		Assert.False(Find(button, "LockedPanel").activeSelf);
		Assert.True(Find(button, "AvailablePanel").activeSelf);
		entry.Purchase();
		entry.SetDisplay(0);
		Assert.False(Find(button, "LockedPanel").activeSelf);
		Assert.False(Find(button, "AvailablePanel").activeSelf);
		Assert.True(Find(button, "NewPanel").activeSelf);
		entry.Use();
		entry.SetDisplay(0);
		Assert.False(Find(button, "NewPanel").activeSelf);
		// After Use, the purchase key for this name holds 1; -1 would mean there is no entry.
		Assert.Equal(1, PlayerPrefs.GetInt("SlimePurchase-" + name, -1));

		var clicks = "";
		entry.AddSelectAction(() => clicks += "S");
		entry.AddAvailableAction(() => clicks += "A");
		entry.AddLockedAction(() => clicks += "L");
		entry.AddDeleteAction(() => clicks += "D");
		foreach (var clicked in new[] { "AvailablePanel", "LockedPanel", "DeleteButton" }) {
			Find(button, clicked).GetComponent<Button>().onClick.Invoke();
		}
		button.GetComponent<Button>().onClick.Invoke();
		// Each button adds only its own letter, in click order, and the main button's select
		// action comes last.
		Assert.Equal("ALDS", clicks);
		entry.SetDeletionAllowed(false);
		Assert.False(Find(button, "DeleteButton").activeSelf);

		var other = Program.BuildListButton();
		// A name without the user prefix has no label, so its background is hidden.
		var free = new SlimeUIElement("Classic", other, null, 0);
		free.SetDisplay(0);
		Assert.Equal("", Find(other, "SlimeLabel").GetComponent<Text>().text);
		Assert.False(Find(other, "LabelBackground").activeSelf);
		Assert.False(Find(other, "LockedPanel").activeSelf);
		Assert.False(Find(other, "NewPanel").activeSelf);
	}

	/// <summary>
	/// Only clones of the bead asset count, because the slime's other children are its three light
	/// objects.
	/// </summary>
	static List<Transform> Beads(Slimer slimer) {
		var beads = new List<Transform>();
		for (int i = 0; i < slimer.transform.childCount; i++) {
			if (slimer.transform.GetChild(i).name == "Bead(Clone)") {
				beads.Add(slimer.transform.GetChild(i));
			}
		}
		return beads;
	}

	[Fact]
	public void LoadedChildrenRideOnTheSurface() {
		var a = Program.BuildSlime("A");
		a.childCount = 5;
		a.childScale = 2f;
		a.allowChild3dRotation = true;
		var b = StorageTests.SaveAndLoad(a);
		SlimeStorage.Load("Test", b);
		var beads = Beads(b);
		// The second Load must replace the first load's beads, giving 5, not 10.
		Assert.Equal(5, beads.Count);
		b.gameObject.SendMessage("Update");
		foreach (var bead in beads) {
			Assert.InRange(bead.position.x, -0.5f, 0.5f);
			Assert.InRange(bead.position.y, -0.5f, 0.5f);
			Assert.InRange(bead.position.z, -0.25f, -0.2f);
			Assert.InRange(bead.localScale.x, 1.6f, 2f);
			Assert.Equal("Bead(Clone)", bead.GetComponent<MeshRenderer>().material.name);
		}

		var before = beads.ConvertAll(bead => bead.position.z);
		for (int i = 0; i < b.vertices.Length; i++) {
			b.vertices[i].z += 1f;
		}
		b.gameObject.SendMessage("Update");
		for (int i = 0; i < beads.Count; i++) {
			// Lifting every vertex by 1 moves each bead by exactly 1, and since the surface is
			// still flat it adds no tilt.
			Assert.Equal(before[i] + 1f, beads[i].position.z, 4);
			Assert.Equal(0f, beads[i].localEulerAngles.x, 3);
		}

		// Each row climbs 1 and each vertex 0.1 more: far past the tilt's 20 degrees.
		for (int i = 0; i < b.vertices.Length; i++) {
			b.vertices[i].z = i * 0.1f;
		}
		b.gameObject.SendMessage("Update");
		foreach (var bead in beads) {
			// Both tilts stop at the same 20 degrees, even though the climb along a row is ten
			// times smaller than across rows.
			Assert.Equal(20f, bead.localEulerAngles.x, 3);
			Assert.Equal(20f, bead.localEulerAngles.y, 3);
		}
	}
}
