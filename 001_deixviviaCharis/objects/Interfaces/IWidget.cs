/*
 * The contract between a form view and each of its widgets: size, left and right neighbours,
 * validity and change state, and the steps for configuring a widget, committing it and refreshing
 * it from its object. Widths are exposed both per widget and including neighbours, so the
 * container can share a row's width.
 */
using System;

namespace de.ixvivia.Charis.Interfaces {
  /// <summary>
  /// A widget of a form view, as laid out by its container.
  /// </summary>
  public interface IWidget : IFocusable {
    int Width { get; set; }
    int Height { get; set; }
    string AttributeName { get; set; }
    bool Disabled { get; set; }
    bool ReadOnly { get; set; }
    IWidget LeftNeighbor { get; set; }
    IWidget RightNeighbor { get; set; }
    IObjectAdministration OwnerFormView { get; set; }
    int AdjacentX { get; }
    /// <summary>
    /// A nullable result, so a widget can report a state other than valid or invalid.
    /// </summary>
    bool? IsValid { get; }
    DateTime LastChangeTimestamp { get; }
    bool HasDynamicValue { get; }
    bool IsInChange { get; }
    bool IsUncommittable { get; }
    bool IsMandatory { get; }
    bool LabelOnLeftHandSide { get; }
    int WidthIncludingNeighbors { get; }
    int MinLabelWidth { get; }
    void Configure(object model, bool preview);
    void AssignTooltip();
    void UpdateState();
    void FocusValueControl();
    void CommitChange();
    void WriteFrontendValueToObject();
    void AssureUpToDate();
    void RefreshDynamicReferences();
    void UpdateCurrentObject(object newObject);
    void ValueChangedByObject();
    void ResizeLabelAndWidget(int labelWidth);
    void ApplyAdditionalWidth(int additionalWidth);
  }
}
