/*
 * Finds toolbar items by the name of a BarMngrItem value, reads or changes their state, and fills
 * drop-down submenus from lists of tagged strings. Lookups search the main form's item collection.
 * When no item matches, the setters do nothing and IsEnabled and IsVisible return false.
 * BarButtonExn ties a button's Name to its BarMngrItem so that these name lookups can find it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using Activatar;
using ILVSLib;
using ILStandardLIB;
using VectorDraw.Professional.ModelessCommand;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.Command;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraDocumentViewer;
using VectorDraw.Generics;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.ComponentModel;
using VectorDraw.Professional.PrdDataClasses;

namespace valleNia {
  public static class BarMngr {
    static IMainFrm MainFrm { get { return ilLIB.MainForm as IMainFrm;} }
    /// <summary>
    /// Indexes the given manager's items by the enum value's name; the overload below searches the
    /// main form's items instead.
    /// </summary>
    public static BarItem GetItem(this BarManager barManager, BarMngrItem barItem) {
      return barManager.Items[barItem.ToString()];
    }
    public static BarItem GetItem(BarMngrItem barItem) {
      // The name match ignores case, and the first matching item wins.
      if (MainFrm.BarItems != null) {
        foreach (BarItem bt in MainFrm.BarItems)
          if (String.Compare(bt.Name, barItem.ToString(), true) == 0) return bt;
      }
      return null;
    }
    public static void SetBarItemVisibility(BarMngrItem barItem, bool isVisible) {
      var bt = GetItem(barItem);
      if (bt != null) bt.Visibility = isVisible ? BarItemVisibility.Always : BarItemVisibility.Never;
    }
    public static void SetBarItemEnabled(BarMngrItem barItem, bool isEnabled) {
      var bt = GetItem(barItem);
      if (bt != null) bt.Enabled = isEnabled;
    }
    public static bool IsEnabled(this BarMngrItem barItem) {
      var bt = GetItem(barItem);
      if (bt != null) return bt.Enabled;
      return false;
    }
    /// <summary>
    /// Only Always counts as visible; any other visibility value reads as hidden.
    /// </summary>
    public static bool IsVisible(this BarMngrItem barItem) {
      var bt = GetItem(barItem);
      if (bt != null) return bt.Visibility == BarItemVisibility.Always;
      return false;
    }
    public static void SetBarItemGetData(BarMngrItem barItem, EventHandler eventHandler) {
      var bt = GetItem(barItem);
      // Each call adds one more subscription, so calling this twice makes the handler run twice;
      // items that are not BarSubItem are left alone.
      if ((bt != null) && (bt is BarSubItem)) (bt as BarSubItem).GetItemData += eventHandler.Invoke;
    }
    public static bool IsBarItem(this BarItem bi, BarMngrItem barItem) {
      return GetItem(barItem) == bi;
    }

    /// <summary>
    /// Buttons are reused by tag across the whole manager, so refilling a menu does not create
    /// duplicates; a reused button keeps the click handler and category it was created with, even
    /// when ie or categ differ.
    /// </summary>
    public static void FillDropDown(this BarSubItem bsi, List<string> lst, ItemClickEventHandler ie, BarManagerCategory categ) {
      bsi.ItemLinks.Clear();
      if (lst == null) return;
      BarManager bm = bsi.Manager;
      foreach (var drg in lst) {
        // An entry holds Caption and Tag tokens separated by ';'; when a token comes back empty,
        // the whole entry string is used in its place.
        string caption = ilLIB.ReadToken("Caption", drg, ";");
        if (caption == "") caption = drg;
        string tag = ilLIB.ReadToken("Tag", drg, ";");
        if (tag == "") tag = drg;
        BarButtonItem bi = null;
        foreach (BarItem bii in bm.Items) if (bii is BarButtonItem) {
            if (bii.Tag != null && ilLIB.IsEqual(bii.Tag.ToString(), tag)) {
              bi = bii as BarButtonItem;
              break;
            }
          }
        if (bi == null) {
          bi = new BarButtonItem(bm, "");
          bi.Tag = tag;
          bi.ItemClick += ie.Invoke;
          bi.Category = categ;
        }
        // A caption that names an existing file shows only the file name; for example, a full path
        // ending in plan.dwg shows plan.dwg.
        if (File.Exists(caption))
          bi.Caption = Path.GetFileName(caption);
        else bi.Caption = caption;
        bsi.AddItem(bi);
      }
    }
  }

  public class BarButtonExn: BarButton {
    public BarMngrItem Item {
      get { return m_Item; }
      // Setting Name here is what lets GetItem find this button.
      set { m_Item = value; Name = m_Item.ToString(); }
    }
    BarMngrItem m_Item = BarMngrItem.bbiNone;
  }
}
