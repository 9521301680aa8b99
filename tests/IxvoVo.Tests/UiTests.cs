/*
 * Checks two parts of the viewer UI. The desktop two-button dialog must run the action of the
 * button clicked, hide itself or its modal panel, and run the toggle action only when the toggle
 * is checked. The "Update Property Editor Tree" command must store both trees and tell listeners,
 * or on malformed XML throw and change nothing. DesktopDialog builds a minimal desktop UI and
 * installs it in the static instances, and each property-editor test resets the shared
 * PropertyEditorState first.
 */
using System.Reflection;
using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using net.zalvevex.wellania.namedpipe.messaging.message;
using Remote_Property_Editor;
using Remote_Property_Editor.Messaging;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZENBEVIO.UI;

namespace IxvoVo.Tests;

/// <summary>
/// Tests in one xUnit collection never run at the same time. These tests replace static instances
/// (DesktopUI.Instance, HMDUIManager.Instance, the PropertyEditorState singleton), so they share a
/// collection with other classes that use them.
/// </summary>
[Collection("viewer statics")]
public class UiTests
{
    /// <summary>
    /// Makes a new GameObject named after the component type, parents it under the given object and
    /// returns the added component.
    /// </summary>
    static T Child<T>(GameObject parent) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    static (TwoButtonDialog dialog, GameObject modal) DesktopDialog()
    {
        var root = new GameObject("DesktopUI");
        // The root is inactive before DesktopUI is added, so Unity does not run any Awake or
        // OnEnable of DesktopUI during this setup.
        root.SetActive(false);
        var ui = root.AddComponent<DesktopUI>();
        ui.ModalPanel = new GameObject("Modal");
        var go = new GameObject("TwoButtonDialog");
        // The dialog starts hidden, so an active dialog after a call shows that the call opened
        // it.
        go.SetActive(false);
        var dialog = go.AddComponent<TwoButtonDialog>();
        dialog.TitleText = Child<Text>(go);
        dialog.BodyText = Child<Text>(go);
        dialog.FirstButtonText = Child<Text>(go);
        dialog.SecondButtonText = Child<Text>(go);
        dialog.SecondButton = Child<Button>(go);
        dialog.DontShowToggle = Child<Toggle>(go);
        // Both dialog fields point to the same instance, so the tests see the dialog whichever
        // field is used.
        ui.IxvoVoTwoButtonDialog = ui.ZENBEVIOTwoButtonDialog = dialog;
        DesktopUI.Instance = ui;
        // With the HMD UI manager cleared and the desktop UI installed, the dialog shown is the
        // one built here.
        HMDUIManager.Instance = null;
        return (dialog, ui.ModalPanel);
    }

    [Fact]
    public void TwoButtonDialogOnDesktopRunsTheFirstActionWhenItsFirstButtonIsClicked()
    {
        var (dialog, _) = DesktopDialog();
        string chosen = null;
        // showTwoButtonDialog is a private static method and is reached by reflection. If no
        // non-public static method of that name exists, GetMethod returns null and Invoke throws
        // NullReferenceException. The arguments are title, body, first action, second action,
        // first label and second label.
        typeof(ApplicationUIState).GetMethod("showTwoButtonDialog", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, new object[] { "Recalibrate", "Would you like to recalibrate?", (System.Action)(() => chosen = "first"), (System.Action)(() => chosen = "second"), "Continue", "Cancel" });
        Assert.True(dialog.gameObject.activeSelf);
        Assert.Equal("Continue", dialog.FirstButtonText.text);
        Assert.Equal("Cancel", dialog.SecondButtonText.text);

        dialog.OnFirstButtonClicked();

        Assert.Equal("first", chosen);
        // Clicking runs the first action and also hides the dialog.
        Assert.False(dialog.gameObject.activeSelf);
    }

    [Fact]
    public void ModalTwoButtonDialogRunsTheToggleActionOnlyWhenTheToggleIsChecked()
    {
        var (dialog, modal) = DesktopDialog();
        int toggled = 0;
        // The last argument true makes this a modal dialog, so its modal panel is active. Between
        // this call and the next, only the eighth argument changes, from false to true.
        dialog.Show("t", "b", null, null, "Continue", "Close", true, false, () => toggled++, null, true);
        Assert.True(modal.activeSelf);
        // With the eighth argument false, closing through the second button leaves the toggle
        // action unrun but still hides the modal panel.
        dialog.OnSecondButtonClicked();
        Assert.Equal(0, toggled);
        Assert.False(modal.activeSelf);

        dialog.Show("t", "b", null, null, "Continue", "Close", true, true, () => toggled++, null, true);
        // With the eighth argument true, the first button runs the toggle action exactly once.
        dialog.OnFirstButtonClicked();
        Assert.Equal(1, toggled);
    }

    /// <summary>
    /// Counts data-model change notices, to check that a tree update sends exactly one and a failed
    /// one sends none.
    /// </summary>
    class Listener : DataModelListener
    {
        public int calls;
        public void dataModelChanged() { calls++; }
    }

    [Fact]
    public void PropertyEditorTreeUpdateReachesRegisteredDataModelListener()
    {
        // PropertyEditorState is a process-wide singleton, so it is reset to drop trees and
        // listeners left by earlier tests.
        PropertyEditorState.getInstance().reset();
        var listener = new Listener();
        PropertyEditorState.getInstance().addDataModelListener(listener);
        // The command is made by name through MessageFactory. The cast throws InvalidCastException
        // if that name yields another kind of object.
        var invokeable = (AbstractCommandInvokeable)new MessageFactory().create("Update Property Editor Tree");
        // One category, so the parsed properties tree must hold exactly one.
        string properties = "<Tree><Category><Name>Size</Name></Category></Tree>";
        var args = new MessageDataBuilder().putString("PROPERTIES", properties).putString("FINISHES", "<Tree/>").build();

        // The call runs synchronously on this thread, so the listener count can be checked right
        // after. The returned data is not used.
        invokeable.invoke(args, out MessageData returned);

        Assert.Equal(1, listener.calls);
        Assert.Equal(properties, PropertyEditorState.getInstance().getPropertiesString());
        Assert.Single(PropertyEditorState.getInstance().getPropertiesTree().categories);
        Assert.Empty(PropertyEditorState.getInstance().getFinishesTree().categories);
    }

    [Fact]
    public void MalformedTreeUpdateLeavesStateUnchangedAndListenersUntold()
    {
        PropertyEditorState.getInstance().reset();
        var listener = new Listener();
        PropertyEditorState.getInstance().addDataModelListener(listener);
        var invokeable = (AbstractCommandInvokeable)new MessageFactory().create("Update Property Editor Tree");
        // PROPERTIES is well formed, but FINISHES is an unclosed element.
        var args = new MessageDataBuilder().putString("PROPERTIES", "<Tree/>").putString("FINISHES", "<Tree>").build();

        // ThrowsAny accepts any exception type, so the test fixes only that the call fails, not
        // how.
        Assert.ThrowsAny<System.Exception>(() => invokeable.invoke(args, out MessageData returned));

        Assert.Equal(0, listener.calls);
        // Even the well-formed properties tree is not kept, so nothing is stored unless both trees
        // parse.
        Assert.Null(PropertyEditorState.getInstance().getPropertiesTree());
    }
}
