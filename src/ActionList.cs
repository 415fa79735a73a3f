/*
 * Keeps a capped undo history of actions and nested action lists. Add stores an action's info and
 * appends it, dropping the oldest entry once there are more than 50. Undo pops the newest entry:
 * it undoes a single action directly, or empties a nested list entry by entry. Each clear, add,
 * removal and successful undo sends a LayoutModified notification. The subclasses add nothing but
 * a distinct type, each forwarding its parent list to the base constructor.
 */
using System;
using System.Collections.Generic;
using Activatar;
using ILVSLib;
using ILVSLib.Notifications;

namespace valleNia {
  public class ActionsList: IActionsList {
    /// <summary>
    /// Calls the constructor of the given type that takes the single argument prms; the as cast
    /// yields null when the created object is not an IAction, and CreateActionList below does the
    /// same for ActionsList.
    /// </summary>
    public static IAction CreateAction(Type action, object prms) {
      return Activator.CreateInstance( action, new object[] { prms }) as IAction;
    }
    public static ActionsList CreateActionList(Type action, object prms) {
      return Activator.CreateInstance( action, new object[] { prms}) as ActionsList;
    }

    public List<object>  Items    { get;set; }
    public bool HasItems   { get { return Items.Count > 0;} }

    public IActionsList ParentActionsList { get; set; }
    private const int MaxItemsNo = 50;

    /// <summary>
    /// Clear creates the empty list here, so a notification is already sent at construction.
    /// </summary>
    public ActionsList(IActionsList parentActionsList) {
      ParentActionsList = parentActionsList;
      Clear();
    }

    public void Clear() {
      Items   = new List<object> ();
      NotificationsManager.SendNotification(new ApplicationNotificationMessage(ApplicationNotificationCode.LayoutModified, null));
    }

    /// <summary>
    /// With checkItem set, an action that reports no changes after StoreActionInfo is not stored;
    /// adding a 51st item pushes the oldest one out, which sends two notifications, one from
    /// DeleteLast and one from Add.
    /// </summary>
    public void Add(object item, object info, bool checkItem = false) {
      if (item == null) return;
      if (item is IAction) {
        (item as IAction).StoreActionInfo(info, false);
        if (checkItem && (!(item as IAction).HasChanges)) return;
      }
      Items.Add(item);
      if (Items.Count > MaxItemsNo) DeleteLast();
      NotificationsManager.SendNotification(new ApplicationNotificationMessage(ApplicationNotificationCode.LayoutModified, null));
    }
    /// <summary>
    /// Removes index 0, the oldest entry, while Undo takes entries from the other end.
    /// </summary>
    public void DeleteLast() {
      if (Items.Count > 0) {
        Items.RemoveAt(0);
        NotificationsManager.SendNotification(new ApplicationNotificationMessage(ApplicationNotificationCode.LayoutModified, null));
      }
    }
    public void Undo(IUndoInfo undoInfo) {
      if (Items.Count == 0) return;
      // The finally pops the entry even when its undo fails, so that step is not tried again; the
      // notification below is skipped in that case.
      try {
        object lastItem = Items[Items.Count - 1];
        if (lastItem is IAction) {
          (lastItem as IAction).Undo(undoInfo);
        }
        else if (lastItem is ActionsList)
          Undo(lastItem as ActionsList, undoInfo);
        else ilLIB.ThrowExceptionSNH("Action item not defined");
      }
      finally {
        Items.RemoveAt(Items.Count - 1);
      }
      NotificationsManager.SendNotification(new ApplicationNotificationMessage(ApplicationNotificationCode.LayoutModified, null));
    }

    private void Undo(ActionsList actions, IUndoInfo undoInfo) {
      // Each call to the nested list's Undo removes one of its entries, so the loop ends when the
      // nested list is empty, undoing its newest entry first.
      while (actions.Items.Count > 0) {
        actions.Undo(undoInfo);
      }
    }
  }

  public class CopyFigureActionsList: ActionsList
  {
    public CopyFigureActionsList(ActionsList parentActionsList) : base(parentActionsList) { }
  }

  public class DeleteFiguresActionsList: ActionsList
  {
    public DeleteFiguresActionsList(IActionsList parentActionsList) : base(parentActionsList) { }
  }

  public class DuplicateFiguresActionsList: ActionsList
  {
    public DuplicateFiguresActionsList(IActionsList parentActionsList) : base(parentActionsList) { }
  }

  public class DuplicateMsrmntActionsList: ActionsList
  {
    public DuplicateMsrmntActionsList(IActionsList parentActionsList) : base(parentActionsList) { }
  }

  public class MoveFigureActionsList: ActionsList
  {
    public MoveFigureActionsList(ActionsList parentActionsList)
      : base(parentActionsList) {}
  }

  public class PasteMsrmntsActionsList: ActionsList
  {
    public PasteMsrmntsActionsList(IActionsList parentActionsList) : base(parentActionsList) { }
  }

  public class SplitMsrmntFiguresActionsList: ActionsList
  {
    public SplitMsrmntFiguresActionsList(ActionsList parentActionsList)
      : base(parentActionsList) {}
  }

  public class FocusMsrmntInfo
  {
    public lncModules ModuleType { get; set; }
  }
}
