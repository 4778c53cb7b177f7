/*
 * Shows one recipe in a UI row. GetDrawableElements supplies the recipe's sprite, name, tools text
 * and property list, and UpdateDisplay writes them into the image and text fields. Initialize must
 * run first so that _recipe is set.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RecipeElement : MonoBehaviour {
    public Image _sprite;
    public RecipeKnowledge _recipe;
    public TMP_Text _displayName;
    public TMP_Text _description;
    public Sprite _unknownSprite;

    public void Initialize(RecipeKnowledge recipe) {
        _recipe = recipe;
        UpdateDisplay();
    }

    public void UpdateDisplay() {
        Sprite foodImage;
        string foodName;
        string foodDescription;
        string tools;
        List<string> foodProperties;
        _recipe.GetDrawableElements(out foodImage, out foodName, out foodDescription, out tools, out foodProperties);

        // Falls back to _unknownSprite when the recipe supplies no image.
        if (foodImage != null) {
            _sprite.sprite = foodImage;
        }
        else {
            _sprite.sprite = _unknownSprite;
        }

        _displayName.text = foodName;
        // Appends each property to the tools text, with "; " between properties but none before
        // the first or after the last. For example, tools "Pan" with properties Hot and Sweet
        // gives "PanHot; Sweet".
        for (int i = 0; i < foodProperties.Count; i++) {
            tools += foodProperties[i];
            if (i != foodProperties.Count - 1)
                tools += "; ";
        }
        _description.text = tools;
    }
}
