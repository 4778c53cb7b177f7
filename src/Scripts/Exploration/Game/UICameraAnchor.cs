/*
 * Anchors to whatever GameUtil.UICamera holds, in the editor through OnValidate and at runtime in
 * Awake, instead of to a parent camera.
 */
using UnityEngine;

public class UICameraAnchor : tk2dCameraAnchor {

    private void OnValidate() {
        var camera = GameUtil.UICamera;

        if (camera != AnchorCamera) {
            AnchorCamera = camera;
        }
    }

    private void Awake() {
        _isChildOfCamera = false;

        AnchorCamera = GameUtil.UICamera;
    }

}
