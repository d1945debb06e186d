/*
 * Creates widgets for FormViewWidget models from a class name. WidgetClass wins over the name
 * derived from WidgetType. With no name, a blank comment gives a panel, otherwise a label.
 * Otherwise the type is searched by Type.GetType, then in every loaded assembly, then in the
 * coding folder.
 */
namespace de.ixvivia.Charis.Factories {
  using Interfaces;
  using Objects;
  using Objects.Objects;
  using Tools;
  using Widgets;
  using System;
  using System.Reflection;

  public class WidgetFactory : IWidgetFactory {
    public IWidget CreateWidget(object model) {
      var formViewWidget = model as FormViewWidget;
      if (formViewWidget == null) {
        // A null model or a model of any other type is rejected.
        throw new Exception("model is empty");
      }

      var widgetTypeName = formViewWidget.WidgetClass ?? formViewWidget.WidgetType?.GetClassName();

      if (string.IsNullOrEmpty(widgetTypeName)) {
        if (!string.IsNullOrWhiteSpace(formViewWidget.Comment)) {
          return new LabelWidget();
        }
        
        return new PanelWidget();
      }

      // Without an assembly-qualified name, Type.GetType finds only types in the calling assembly
      // and mscorlib, hence the wider searches below.
      var type = Type.GetType(widgetTypeName);
      if (type != null) {
        // A type that does not implement IWidget yields null instead of an exception.
        return Activator.CreateInstance(type) as IWidget;
      }

      // Timing starts only here, so only the slower assembly and folder lookups are logged.
      var start = DateTime.Now;
      try {
        foreach (var loadedAssembly in AppDomain.CurrentDomain.GetAssemblies()) {
          type = loadedAssembly.GetType(widgetTypeName);
          if (type != null) {
          return Activator.CreateInstance(type) as IWidget;
          }
        }
        
        // Thrown on purpose so the catch below can try the coding-folder fallback. Only a class
        // not found gets there; an error from a found class's constructor is passed on.
        throw new System.Exception("class " + widgetTypeName + " not found");
      } catch (System.Exception) when (type == null) {
        // Without a coding folder, the "not found" exception is rethrown.
        string folder = RuntimeSettings.CodingFolder;
        if (string.IsNullOrEmpty(folder)) {
          throw;
        }

        type = TypeExtension.WidgetTypeFromFullyQualifiedClassName(widgetTypeName, Conf.DatabaseSettings.UserDatabaseName, folder);
        if (type != null) {
          return Activator.CreateInstance(type) as IWidget;
        }

        throw;
      } finally {
        // The log entry is written on success and on failure alike.
        Conf.Logging.LogDuration(MethodBase.GetCurrentMethod(), start, "loading class " + widgetTypeName);
      }
    }
  }
}
