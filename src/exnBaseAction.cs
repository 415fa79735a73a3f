/*
 * Base for data operations run through host services. LoadData fetches a dataset for update and
 * checks whether the data can be locked. SaveChanges writes the dataset back, and ReleaseLocks
 * clears the in-use marks. Subclasses supply the action items, codes and method parameters by
 * overriding their getters.
 */
using System;
using System.Data;
using vdControls;
using Activatar;
using HostServices;
using ILVSLib;

namespace valleNia {
  public class exnBaseAction: IexnBaseAction {
    protected DataSet  m_Dataset  = null;
    protected bool     m_DataLocked         = false;
    protected string   m_UserEditingData    = "";
    protected HostServices.Services  m_Services      = null;

    public exnBaseAction(Guid operationId) {
      OperationId = operationId;
    }

    public Guid OperationId { get; set;}
    public virtual bool PerformAction(object prms) {
      return true;
    }
    public virtual HostServices.Services Services {
      get {
        // Services must be assigned before any load, save or lock call.
        if (m_Services == null) ilLIB.ThrowExceptionSNH("Services has not been defined");
        return m_Services;
      }
      set {
        m_Services = value;
      }
    }
    public DataSet Dataset     { get { return m_Dataset;} }
    public bool    DataLocked  { get { return m_DataLocked;} }
    public virtual DataItem[] ActionItems   { get { return null; } }
    public virtual object[] MethodsParams   { get  { return null; } }
    public virtual void LoadData() {
      if (m_Dataset != null) m_Dataset.Dispose();
      // Disposes the previous dataset first. ActionItems must hold at least one item, since only
      // its first item and the first code, if any, are checked for locking; the ref argument lets
      // that call fill m_UserEditingData.
      m_Dataset = Services.LoadData(OperationId, null, ActionItems, ItemsCode, MethodsParams, ObjectUseMode.forUpdate);
      m_DataLocked = Services.CanLockData(ActionItems[0], ItemsCode != null ? ItemsCode[0] : null, ref m_UserEditingData);
    }
    public virtual string[] ItemsCode { get { return null; } }
    public virtual void SaveChanges() {
      Services.SaveData(OperationId, m_Dataset);
    }
    public void ReleaseLocks() {
      Services.AppMngmntHostServices.ClearObjectsInUse(ActionItems, ItemsCode);
    }
    public void WarnIfDataNotEditable() {
      if (!DataLocked) DevExpress.XtraEditors.XtraMessageBox.Show(string.Format(ILStandardLIB.ilStandardLIB.RsrcMngr.GetStrRsrc("DataAreLocked"), m_UserEditingData), "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
    }
    public void PassLockingInfo(string userEditingData) {
      m_UserEditingData = userEditingData;
      // An empty or null name counts as data locked for this user; any name marks the data as not
      // editable, and WarnIfDataNotEditable shows that name.
      m_DataLocked      = string.IsNullOrEmpty(m_UserEditingData);
    }
  }
}
