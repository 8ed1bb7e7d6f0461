namespace RhinoCodeEditor.Tests;
public class SmokeTests { [Xunit.Fact] public void Runs() { } }
