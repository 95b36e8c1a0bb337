/*
 * Registers a Rhino object properties page for details and block instances, shown only when the
 * document's selection is reported to hold ValreLix objects, with its control built on first
 * request and refreshed through it.
 */
using TELSAZO.Pack.Extensions;
using Rhino.DocObjects;
using Rhino.UI;
using DrawingIcon = System.Drawing.Icon;

namespace TELSAZO.Pack.UI;

class EtoObjectPropertiesPage: ObjectPropertiesPage
{
  WTObjectPropertiesPageControl m_page_control;

  public override PropertyPageType PageType => (PropertyPageType)10;
  /// <summary>
  /// Flags combine, so either object type qualifies.
  /// </summary>
  public override ObjectType SupportedTypes => 
    ObjectType.Detail | 
    ObjectType.InstanceReference;

  public override string EnglishPageTitle => "ValreLix Properties";

  public override DrawingIcon PageIcon(System.Drawing.Size sizeInPixels) => Resources.ResourceManager.appicon_detail;

  /// <summary>
  /// Built once and reused for every later request.
  /// </summary>
  public override object PageControl => m_page_control ?? (m_page_control = new WTObjectPropertiesPageControl());

  public override bool ShouldDisplay(ObjectPropertiesPageEventArgs e) => e.Document.Objects.SelectionContainsValreLixObjects();

  public override void UpdatePage(ObjectPropertiesPageEventArgs e) => m_page_control.UpdatePage();
}
