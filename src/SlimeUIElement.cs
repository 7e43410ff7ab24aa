/*
 * Binds one slime's list button to a purchase counter kept in PlayerPrefs under a key built from
 * the slime name. The constructor finds the button's child panels and fills in the label and price
 * texts. Callers attach click handlers through the Add methods, then call SetDisplay with the
 * current credits to show the new, locked or available state.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public struct SlimeUIElement {
    public readonly string name;
    public readonly string label;
    public readonly int cost;
    GameObject ListButton;
    GameObject LockedPanel;
    GameObject AvailablePanel;
    GameObject DeleteButton;
    GameObject NewPanel;
    Slider CreditSlider;
    public readonly Texture2D texture;

    /// <summary>
    /// Renames the button to the slime name and hides the label background when the label is empty;
    /// NBidi reorders the label text for display.
    /// </summary>
    public SlimeUIElement(string name, GameObject ListButton, Texture2D texture, int cost) {
        this.name = name;
        this.cost = cost;
        this.ListButton = ListButton;
        this.ListButton.name = name;
        this.texture = texture;
        this.ListButton.GetComponent<RawImage>().texture = texture;

        LockedPanel = GameUtils.FindDeepChild(ListButton, "LockedPanel");
        AvailablePanel = GameUtils.FindDeepChild(ListButton, "AvailablePanel");
        DeleteButton = GameUtils.FindDeepChild(ListButton, "DeleteButton");
        NewPanel = GameUtils.FindDeepChild(ListButton, "NewPanel");
        label = Slimer.GetSlimeLabel(name);
        GameUtils.FindDeepChild(ListButton, "LabelBackground").SetActive(label.Length > 0);
        GameUtils.FindDeepChild(ListButton, "SlimeLabel").GetComponent<Text>().text = NBidi.NBidi.LogicalToVisual(label);
        CreditSlider = GameUtils.FindDeepChild(LockedPanel.transform, "CreditSlider").GetComponent<Slider>();
        GameUtils.FindDeepChild(LockedPanel.transform, "PriceText").GetComponent<Text>().text = Slimer.FormatCredit(cost);
        GameUtils.FindDeepChild(AvailablePanel.transform, "PriceText").GetComponent<Text>().text = Slimer.FormatCredit(cost);
    }

    /// <summary>
    /// -1 means not purchased, 0 means purchased but never used, and higher values count uses since
    /// purchase.
    /// </summary>
    int UsageValue {
        get {
            return PlayerPrefs.GetInt("SlimePurchase-" + name, -1);
        }
    }

    public bool IsPurchased {
        get {
            return cost == 0 || UsageValue >= 0;
        }
    }

    public bool IsAvailable(int credits) {
        return !IsPurchased && cost <= credits;
    }

    /// <summary>
    /// New means a paid slime bought but never used: Purchase sets the counter to 0, and the first
    /// Use moves it to 1.
    /// </summary>
    public bool IsNew {
        get {
            return cost > 0 && UsageValue == 0;
        }
    }

    public void Purchase() {
        if (!IsPurchased) {
            PlayerPrefs.SetInt("SlimePurchase-" + name, 0);
        }
    }

    /// <summary>
    /// Free slimes count as purchased, so their counter starts at -1 and the first Use stores 0.
    /// </summary>
    public void Use() {
        if (IsPurchased) {
            PlayerPrefs.SetInt("SlimePurchase-" + name, UsageValue + 1);
        }
    }

    public void AddSelectAction(UnityAction action) {
        ListButton.GetComponent<Button>().onClick.AddListener(action);
    }

    public void AddAvailableAction(UnityAction action) {
        AvailablePanel.GetComponent<Button>().onClick.AddListener(action);
    }

    public void AddLockedAction(UnityAction action) {
        LockedPanel.GetComponent<Button>().onClick.AddListener(action);
    }

    public void AddDeleteAction(UnityAction action) {
        DeleteButton.GetComponent<Button>().onClick.AddListener(action);
    }

    public void SetDeletionAllowed(bool isAllowed) {
        DeleteButton.SetActive(isAllowed);
    }

    public void SetDisplay(int credits) {
        NewPanel.SetActive(IsNew);
        if (IsPurchased) {
            LockedPanel.SetActive(false);
            AvailablePanel.SetActive(false);
        } else if (cost > credits) {
            LockedPanel.SetActive(true);
            AvailablePanel.SetActive(false);
            // Reached only for an unpurchased slime, so cost is nonzero; with 30 credits and cost
            // 120 the slider shows 0.25.
            CreditSlider.value = ((float) credits)/cost;
        } else {
            LockedPanel.SetActive(false);
            AvailablePanel.SetActive(true);
        }
    }
}
