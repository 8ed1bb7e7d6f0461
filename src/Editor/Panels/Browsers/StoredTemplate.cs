/*
 * Wraps a stored code entry so that each code created from it gets a new Id and is unstored.
 */
namespace RhinoCodeEditor.Editor.Panels.Browsers
{
  using System;
  using Rhino.Runtime.Code;
  using Rhino.Runtime.Code.Execution;
  using Rhino.Runtime.Code.Storage;

  sealed class StoredTemplate : StorageEntry
  {
    public StoredTemplate(ICode icode) : base(icode)
    {
    }

    public StoredTemplate(ICode icode, Uri uri) : base(icode, uri)
    {
    }

    public override Code CreateCode()
    {
      // The Id is replaced on every call before the code is created.
      Id = Guid.NewGuid();

      var code = base.CreateCode();
      code.Unstore();

      return code;
    }
  }
}
