/*
 * Models one compared element as a pair of old-side and new-side values (names, parents, IDs,
 * source files, ordinals, XML snapshots) plus the property-level changes found for it, and shapes
 * those values for JSON output. Display names are built from Name/Name2 or NewName/NewName2, then
 * truncated and marked at separator characters for the *_DisplayTrunc forms. Name_Sort and
 * NameChangeType are derived from them on every read. JsonProperty attributes give old-side
 * members an Old prefix in JSON, and the contract resolvers select members by those JSON names.
 * Two helpers read EntireXML with regular expressions to find a layout object's kind and to
 * classify its localized type label.
 */
namespace FMComparison_Core
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    public class FMC_FileElement
    {
        /// <summary>
        /// These flags carry no logic in this class. As public fields they are part of the default
        /// contract, but every resolver shown filters them out by name.
        /// </summary>
        public bool     IsBrokenReference           ;
        public bool     IsVisibleInMenu             ;
        public bool     IsAvailableToSiri           ;
        public bool     IsFullAccess                ;

        /// <summary>
        /// Cut-off for TruncateNameDisplay: names of 80 or more characters are cut to their first
        /// 80, and the ellipsis is added only when the name was longer.
        /// </summary>
        private int     kDISPLAY_NAME_MAX_LENGTH    = 80;

        /// <summary>
        /// Gives every new instance a fresh GUID string as P_ID and an empty Changes list, so
        /// Changes can be appended to at once. ScriptChanges is not created here and stays null
        /// until assigned.
        /// </summary>
        public FMC_FileElement()
        {
            this.P_ID = Guid.NewGuid().ToString();
            Changes = new List<FMC_ChangeElement>();
        }

        /// <summary>
        /// Breaks the two-way ConnectedElement link by clearing the partner's back-reference and
        /// then its own. This runs only when the garbage collector finalizes the object, at no
        /// fixed time.
        /// </summary>
        ~FMC_FileElement()
        {
            if (ConnectedElement != null) { ConnectedElement.ConnectedElement = null; ConnectedElement = null; }
        }

        /// <summary>
        /// Per-instance identifier set in the constructor; the public setter lets a caller or
        /// deserializer replace it.
        /// </summary>
        public string                   P_ID                            {   get; set;   }
        public string                   FMP_ID                          {   get; set;   }
        public string                   FMP_UUID                        {   get; set;   }

        /// <summary>
        /// Serialized under the JSON name OldName_Parent, and that is the name the resolvers must
        /// list, not the C# name; SourceFile below is likewise written as OldSourceFile.
        /// </summary>
        [JsonConverter(typeof(EscapeQuoteConverter_JSON))]
        [JsonProperty("OldName_Parent")]
        public string                   Name_Parent                     {   get; set;   }
        /// <summary>
        /// Raw category code; Category_Display derives display text from it, and every resolver
        /// emits it under this name.
        /// </summary>
        public string                   Category                        {   get; set;   }
        [JsonConverter(typeof(EscapeQuoteConverter_JSON))]
        [JsonProperty("OldSourceFile")]
        public string                   SourceFile                      {   get; set;   }
        // different from OldName_Parent; used for specific elements that have parents, like FMObjectScript
        public string                   FMP_ID_Parent                   {   get; set;   } = "";

        /// <summary>
        /// Partner element on the other side of the comparison. The finalizer treats the link as
        /// mutual, clearing the partner's ConnectedElement as well as this one.
        /// </summary>
        public FMC_FileElement  ConnectedElement                        {   get; set;   }
        /// <summary>
        /// Optional secondary element whose four XML snapshots are re-exposed through the Detail*
        /// properties below.
        /// </summary>
        public FMC_FileElement  DetailElement                           {   get; set;   }

        public string                   OldNew                          {   get; set;   }
        public string                   EntireHash                      {   get; set;   }
        public int                      Ordinal                         {   get; set;   }
        public string                   Hierarchy                       {   get; set;   }
        public int                      CH_Duplicate                    {   get; set;   }

        public string                   LO_ID                           {   get; set;   }
        public string                   LO_ID_Parent                    {   get; set;   }

        public MatchType                Resolution                      {   get; set;   }
        /// <summary>
        /// Read by NameChangeType: Add and Delete report NoChange for the name unless both display
        /// names are empty.
        /// </summary>
        public ChangeType               ChangeType                      {   get; set;   }

        /// <summary>
        /// Defaults to the empty string and is serialized as OldName; Name2 follows the same
        /// pattern as OldName2.
        /// </summary>
        [JsonConverter(typeof(EscapeQuoteConverter_JSON))] [JsonProperty("OldName")]
        public string                   Name                            {   get; set;   } = "";
        [JsonConverter(typeof(EscapeQuoteConverter_JSON))] [JsonProperty("OldName2")]
        public string                   Name2                           {   get; set;   } = "";
        /// <summary>
        /// Read-only and recomputed on each access: Name_Display is cut to 80 characters plus an
        /// ellipsis if longer, then the separators are marked. For example, a 95-character name
        /// becomes its first 80 characters followed by "…", with every "/", "_", "|", ":" and "➤"
        /// in it followed by the marker text.
        /// </summary>
        [JsonConverter(typeof(EscapeQuoteConverter_JSON))]
        [JsonProperty("OldName_DisplayTrunc")]
        public string                   Name_DisplayTrunc
        {
            get
            {
                return InsertZeroWidthNonJoinerToNames(
                    TruncateNameDisplay(Name_Display)
                    );
            }
        }
        /// <summary>
        /// Never null: GenerateDisplayName returns "" when Name is empty or null, so
        /// TruncateNameDisplay can read Length without a null check.
        /// </summary>
        [JsonConverter(typeof(EscapeQuoteConverter_JSON))]
        [JsonProperty("OldName_Display")]
        public string                   Name_Display
        {
            get {   return GenerateDisplayName(Name, Name2);    }
        }

        public string                   ID_Display                              { get; set; }

        /// <summary>
        /// Old-side XML snapshot, written as OldEntireXML through CustomBase64Converter.
        /// GetLayoutObjectKind and GetLayoutObjectType parse it and need it to be non-null.
        /// </summary>
        [JsonConverter(typeof(CustomBase64Converter))]
        [JsonProperty("OldEntireXML")]
        public string                   EntireXML                               { get; set; }
        /// <summary>
        /// New-side counterpart of EntireXML, written as NewEntireXML; the two remapped variants
        /// below use the *_Remapped JSON names.
        /// </summary>
        [JsonConverter(typeof(CustomBase64Converter))]
        [JsonProperty("NewEntireXML")]
        public string                   EntireXML_ModifiedMatching              { get; set; }
        [JsonConverter(typeof(CustomBase64Converter))]
        [JsonProperty("OldEntireXML_Remapped")]
        public string                   EntireXML_RemappedOriginal              { get; set; }
        [JsonConverter(typeof(CustomBase64Converter))]
        [JsonProperty("NewEntireXML_Remapped")]
        public string                   EntireXML_RemappedModified              { get; set; }

        /// <summary>
        /// Pass-throughs to DetailElement's snapshots under Detail-prefixed JSON names. The
        /// null-conditional access yields null rather than throwing when DetailElement is unset.
        /// </summary>
        [JsonConverter(typeof(CustomBase64Converter))]
        [JsonProperty("DetailOldEntireXML")]
        public string                   DetailEntireXML                         {   get { return DetailElement?.EntireXML; } }
        [JsonConverter(typeof(CustomBase64Converter))]
        [JsonProperty("DetailNewEntireXML")]
        public string                   DetailEntireXML_ModifiedMatching        {   get { return DetailElement?.EntireXML_ModifiedMatching; } }
        [JsonConverter(typeof(CustomBase64Converter))]
        [JsonProperty("DetailOldEntireXML_Remapped")]
        public string                   DetailEntireXML_RemappedOriginal        {   get { return DetailElement?.EntireXML_RemappedOriginal; } }
        [JsonConverter(typeof(CustomBase64Converter))]
        [JsonProperty("DetailNewEntireXML_Remapped")]
        public string                   DetailEntireXML_RemappedModified        {   get { return DetailElement?.EntireXML_RemappedModified; } }

        public string                   CorrectionNote                          { get; set; }
        /// <summary>
        /// Constant false, so every serialized row carries false under these names.
        /// ElementListContractResolver requests both; ElementDetailContractResolver requests
        /// IsPinned only.
        /// </summary>
        public bool                     IsSelected                              {   get { return false; }  }
        public bool                     IsPinned                                {   get { return false; }  }

        /// <summary>
        /// New-side counterparts of the old-side members above. Unlike those, they keep their C#
        /// names in JSON and have no initializer, so they start null.
        /// </summary>
        [JsonConverter(typeof(EscapeQuoteConverter_JSON))]
        public string                   NewName                         {   get; set;   }
        [JsonConverter(typeof(EscapeQuoteConverter_JSON))]
        public string                   NewName2                        {   get; set;   }
        public string                   NewFMP_ID                       {   get; set;   }
        public string                   NewFMP_ID_Parent                {   get; set;   }
        [JsonConverter(typeof(EscapeQuoteConverter_JSON))]
        public string                   NewName_Parent                  {   get; set;   }
        [JsonConverter(typeof(EscapeQuoteConverter_JSON))]
        public string                   NewSourceFile                   {   get; set;   }
        public int                      NewOrdinal                      {   get; set;   }
        /// <summary>
        /// Same truncate-then-mark pipeline as Name_DisplayTrunc, applied to NewName_Display.
        /// </summary>
        [JsonConverter(typeof(EscapeQuoteConverter_JSON))]
        public string                   NewName_DisplayTrunc
        {
            get
            {
                return InsertZeroWidthNonJoinerToNames(
                    TruncateNameDisplay(NewName_Display)
                    );
            }
        }
        /// <summary>
        /// Also never null: it yields "" when NewName is null or empty, even if NewName2 is set.
        /// </summary>
        [JsonConverter(typeof(EscapeQuoteConverter_JSON))]
        public string                   NewName_Display
        {
            get {   return GenerateDisplayName(NewName, NewName2);    }
        }
        /// <summary>
        /// Returns "", "Change" or "NoChange", judged on display names. Example: a non-Add,
        /// non-Delete element with "Orders" on the old side and "Order" on the new gives "Change";
        /// an Add with "" and "Invoices" gives "NoChange".
        /// </summary>
        public string                   NameChangeType
        {
            get
            {
                // Both sides empty gives "", before ChangeType is even consulted.
                if (Name_Display == "" || Name_Display == null)
                {
                    if (NewName_Display == "" || NewName_Display == null)
                    {
                        return "";
                    }
                }
                // For Add and Delete any non-empty name is reported as NoChange, whatever the two
                // names hold.
                if (ChangeType == ChangeType.Add || ChangeType == ChangeType.Delete)
                {
                    return "NoChange";
                }
                else
                {
                    // For every other change type the old and new display names decide; because
                    // each display name is non-null, the comparison is plain string equality.
                    if (Name_Display != NewName_Display)
                    {
                        return "Change";
                    }
                    if (Name_Display == NewName_Display)
                    {
                        return "NoChange";
                    }
                }
                return "UNKNOWN";
            }
        }

        /// <summary>
        /// Lower-cased sort key that uses the new side when NewName_Display is non-empty and the
        /// old side otherwise, each preceded by its prepend string. Example: NewName_Prepend "2 "
        /// and NewName "Step" give "2 step"; with no new name, OldName_Prepend "" and Name "Zed"
        /// give "zed".
        /// </summary>
        [JsonConverter(typeof(EscapeQuoteConverter_JSON))]
        public string                   Name_Sort
        {
            get
            {
                // HACK to help with sorting a few task elements
                if (NewName_Display != "")
                {
                    return (NewName_Prepend + NewName_Display).ToLower();
                }
                return (OldName_Prepend + Name_Display).ToLower();
            }
        }
        /// <summary>
        /// "BaseTable" is special-cased to "Table". Any other value goes through
        /// FMC_Extensions.SplitCamelCase and then ToTitleCase.
        /// </summary>
        [JsonConverter(typeof(EscapeQuoteConverter_JSON))]
        public string                   Category_Display
        {
            get
            {
                switch (Category)
                {
                    case "BaseTable":
                        return "Table";
                }
                return FMC_Extensions.ToTitleCase(FMC_Extensions.SplitCamelCase(Category));
            }
        }

        /// <summary>
        /// Public fields rather than properties, yet still serialized under these names by the
        /// default contract. Both start as "", and Name_Sort puts them in front of the display
        /// name.
        /// </summary>
        [JsonConverter(typeof(EscapeQuoteConverter_JSON))]
        public string                   OldName_Prepend                 = "";
        [JsonConverter(typeof(EscapeQuoteConverter_JSON))]
        public string                   NewName_Prepend                 = "";

        /// <summary>
        /// Created empty by the constructor; only the two detail resolvers emit it.
        /// </summary>
        public List<FMC_ChangeElement>  Changes                         { get; set; }
        /// <summary>
        /// Not initialized, so it is null until assigned; every resolver except
        /// ElementListContractResolver lists it.
        /// </summary>
        public List<FMC_ScriptChangeRow>  ScriptChanges                 { get; set; }

        /// <summary>
        /// Joins the two name parts with "➤" when both are present. Example: "Invoices" and "Total"
        /// give "Invoices➤Total", and "Invoices" with null gives "Invoices". An empty or null first
        /// part gives "" even when the second part is set.
        /// </summary>
        private string GenerateDisplayName(string Name1, string Name2)
        {
            if (Name1 == "" || Name1 == null)
            {
                return "";
            }
            else if (Name2 == "" || Name2 == null)
            {
                return Name1;
            }

            return Name1 + "➤" + Name2;
        }

        /// <summary>
        /// Requires a non-null string; at 81 or more characters the first 80 are kept and "…" is
        /// appended, giving 81 characters.
        /// </summary>
        private string TruncateNameDisplay(string nameString)
        {
            if (nameString.Length >= kDISPLAY_NAME_MAX_LENGTH)
            {
                string resultString = nameString.Substring(0, kDISPLAY_NAME_MAX_LENGTH);
                // The strings are equal only when the length is exactly 80, so such names pass
                // through untouched.
                if (resultString != nameString)
                {
                    resultString = resultString + "…";
                    nameString = resultString;
                }
            }
            return nameString;
        }

        private string InsertZeroWidthNonJoinerToNames(string name)
        {
            return name
                .Replace("/", "/\\u200C")
                .Replace("_", "_\\u200C")
                .Replace("|", "|\\u200C")
                .Replace(":", ":\\u200C")
                .Replace("➤", "➤\\u200C");
        }

        /// <summary>
        /// Returns the value of the first kind attribute anywhere in EntireXML, or "" if there is
        /// none. The first regex finds, for example, kind="3"; the second isolates the quoted part
        /// "3", and Trim strips the quotes, giving 3. The search is plain text, so the first
        /// occurrence wins whichever element carries it. EntireXML must be non-null, because
        /// Regex.Matches rejects null input.
        /// </summary>
        public string GetLayoutObjectKind ()
        {
            string entireXML = EntireXML;
            MatchCollection matches = Regex.Matches(entireXML, @"kind=\""(.*?)\""");
            if (matches.Count == 0) { return ""; }
            matches = Regex.Matches(matches[0].ToString(), @"\"".*?\""");
            string resultString = matches[0].ToString().Trim('"');
            return resultString;
        }

        /// <summary>
        /// Classifies the object by the first type attribute in EntireXML, extracted the same way
        /// as in GetLayoutObjectKind, and returns UNKNOWN when there is none. The value is compared
        /// against object-type labels in several interface languages. Matching is exact and
        /// case-sensitive, so any spelling not listed falls to UNKNOWN.
        /// </summary>
        public OrganizationRowType GetLayoutObjectType ()
        {
            OrganizationRowType orgRowType;
            string entireXML = EntireXML;
            MatchCollection matches = Regex.Matches(entireXML, @"type=\""(.*?)\""");
            if (matches.Count == 0) { return OrganizationRowType.UNKNOWN; }
            matches = Regex.Matches(matches[0].ToString(), @"\"".*?\""");
            string resultString = matches[0].ToString().Trim('"');

            switch (resultString)
            {
                // The switch does not settle this label alone: the first line of EntireXML is
                // searched for kind="3" (LayoutGraphic) or kind="13" (LayoutChart), and anything
                // else returns UNKNOWN. These branches return directly instead of setting
                // orgRowType.
                case "Gráfico":
                    // Splitting on both CR and LF handles either line ending. Split always returns
                    // at least one entry for a non-null string, so firstLine is set here.
                    string[] xmlStringLines = entireXML.Split(new[] { '\r', '\n' } );
                    string firstLine = xmlStringLines.Length > 0 ? xmlStringLines[0] : null;
                    if (firstLine.Contains("kind=\"3\"")) { return OrganizationRowType.LayoutGraphic; }
                    else if (firstLine.Contains("kind=\"13\"")) { return OrganizationRowType.LayoutChart; }
                    else { return OrganizationRowType.UNKNOWN; }
                // Each group lists one object type's label in several languages. A label can sit
                // in only one group, because C# rejects duplicate case labels.
                case "Button":
                case "Taste":
                case "Botón":
                case "Bouton":
                case "Pulsante":
                case "ボタン":
                case "버튼":
                case "Knop":
                case "Botão":
                case "Knapp":
                case "按钮":
                    orgRowType = OrganizationRowType.LayoutButton;
                    break;
                case "Button Bar":
                case "Tastenleiste":
                case "Barra de botones":
                case "Barre de boutons":
                case "Barra pulsanti":
                case "ボタンバー":
                case "버튼바":
                case "Knoppenbalk":
                case "Barra de botões":
                case "Knapprad":
                case "按钮栏":
                    orgRowType = OrganizationRowType.LayoutButtonBar;
                    break;
                case "Chart":
                case "Diagramm":
                case "Graphique":
                case "グラフ":
                case "차트":
                case "Grafiek":
                case "Diagram":
                case "图表":
                    orgRowType = OrganizationRowType.LayoutChart;
                    break;
                case "Checkbox Set":
                case "Markierungsfelder":
                case "Juego de casillas de verificación":
                case "Jeu de cases à cocher":
                case "Gruppo caselle di controllo":
                case "チェックボックスセット":
                case "체크상자 세트":
                case "Groep selectievakjes":
                case "Conjunto de caixas de seleção":
                case "Kryssrutor":
                case "复选框集":
                    orgRowType = OrganizationRowType.LayoutCheckboxSet;
                    break;
                case "Concealed Edit Box":
                case "Verschlüsseltes Bearbeitungsfeld":
                case "Cuadro de edición oculto":
                case "Zone d'édition masquée":
                case "Casella di modifica nascosta":
                case "マスク付き編集ボックス":
                case "편집 상자 숨기기":
                case "Verborgen invoervak":
                case "Caixa de edição oculta":
                case "Dold redigeringsruta":
                case "隐藏的编辑框":
                    orgRowType = OrganizationRowType.LayoutConcealedEditBox;
                    break;
                case "Container":
                case "Contenedor":
                case "Conteneur":
                case "Contenitore":
                case "オブジェクト":
                case "컨테이너":
                case "容器":
                    orgRowType = OrganizationRowType.LayoutContainer;
                    break;
                case "Drop-down Calendar":
                case "Einblendkalender":
                case "Calendario desplegable":
                case "Calendrier déroulant":
                case "Calendario a discesa":
                case "ドロップダウンカレンダー":
                case "드롭다운 캘린더":
                case "Kalender-keuzelijst":
                case "Calendário suspenso":
                case "Nedrullningsbar kalender":
                case "下拉日历":
                    orgRowType = OrganizationRowType.LayoutDropdownCalendar;
                    break;
                case "Drop-down List":
                case "Einblendliste":
                case "Lista desplegable":
                case "Liste déroulante":
                case "Elenco a discesa":
                case "ドロップダウンリスト":
                case "드롭다운 목록":
                case "Keuzelijst":
                case "Lista suspensa":
                case "Nedrullningsbar lista":
                case "下拉列表":
                    orgRowType = OrganizationRowType.LayoutDropdownList;
                    break;
                case "Edit Box":
                case "Bearbeitungsfeld":
                case "Cuadro de edición":
                case "Zone d'édition":
                case "Casella modifica":
                case "編集ボックス":
                case "편집 상자":
                case "Invoervak":
                case "Caixa de edição":
                case "Redigeringsruta":
                case "编辑框":
                    orgRowType = OrganizationRowType.LayoutEditBox;
                    break;
                // These labels map straight to LayoutGraphic; "Gráfico" is handled separately
                // above by its kind attribute.
                case "Graphic":
                case "Grafik":
                case "Graphismes":
                case "Immagine":
                case "グラフィック":
                case "그래픽":
                case "Afbeelding":
                case "图形":
                    orgRowType = OrganizationRowType.LayoutGraphic;
                    break;
                case "Group":
                case "Gruppe":
                case "Grupo":
                case "Associer":
                case "Gruppo":
                case "グループ化":
                case "그룹":
                case "Groep":
                case "Grupp":
                case "组合":
                    orgRowType = OrganizationRowType.LayoutGroup;
                    break;
                case "Grouped Button":
                case "Gruppierte Taste":
                case "Botón agrupado":
                case "Bouton Associé":
                case "Pulsante di gruppo":
                case "グループ化されたボタン":
                case "그룹화된 버튼":
                case "Gegroepeerde knop":
                case "Botão agrupado":
                case "Grupperad knapp":
                case "组合按钮":
                    orgRowType = OrganizationRowType.LayoutGroupedButton;
                    break;
                case "Line":
                case "Linie":
                case "Línea":
                case "Ligne":
                case "線":
                case "선":
                case "Lijn":
                case "Linha":
                case "Linje":
                case "线":
                    orgRowType = OrganizationRowType.LayoutLine;
                    break;
                case "Oval":
                case "Ellipse":
                case "Óvalo":
                case "Ovale":
                case "楕円":
                case "타원":
                case "Ovaal":
                case "椭圆形":
                    orgRowType = OrganizationRowType.LayoutOval;
                    break;
                case "Panel":
                case "Bereich":
                case "Panneau":
                case "Pannello":
                case "パネル":
                case "패널":
                case "Paneel":
                case "Painel":
                case "面板":
                    orgRowType = OrganizationRowType.LayoutPanel;
                    break;
                case "Popover Button":
                case "Popover-Taste":
                case "Botón panel flotante":
                case "Bouton popover":
                case "Pulsante popover":
                case "ポップオーバーボタン":
                case "팝오버 버튼":
                case "Popover-knop":
                case "Botão popover":
                case "Flytande fönster-knapp":
                case "弹出框按钮":
                    orgRowType = OrganizationRowType.LayoutPopoverButton;
                    break;
                case "Pop-up Menu":
                case "Einblendmenü":
                case "Menú emergente":
                case "Menu local":
                case "Menu a comparsa":
                case "ポップアップメニュー":
                case "팝업 메뉴":
                case "Venstermenu":
                case "Menu pop-up":
                case "Meny":
                case "弹出菜单":
                    orgRowType = OrganizationRowType.LayoutPopupMenu;
                    break;
                case "Portal":
                case "Ausschnitt":
                case "Table externe":
                case "Portale":
                case "ポータル":
                case "포털":
                case "Portaal":
                case "入口":
                    orgRowType = OrganizationRowType.LayoutPortal;
                    break;
                case "Radio Button Set":
                case "Optionsfelder":
                case "Juego de botones circulares":
                case "Jeu de cercles d'option":
                case "Gruppo pulsanti di opzione":
                case "ラジオボタンセット":
                case "라디오 버튼 세트":
                case "Groep keuzerondjes":
                case "Conjunto de botões de opção":
                case "Alternativknappar":
                case "单选按钮集":
                    orgRowType = OrganizationRowType.LayoutRadioButtonSet;
                    break;
                case "Rectangle":
                case "Rechteck":
                case "Rectángulo":
                case "Rettangolo":
                case "長方形":
                case "직사각형":
                case "Rechthoek":
                case "Retângulo":
                case "Rektangel":
                case "矩形":
                    orgRowType = OrganizationRowType.LayoutRectangle;
                    break;
                case "Rounded Rectangle":
                case "Abgerundetes Rechteck":
                case "Rectángulo redondeado":
                case "Rectangle arrondi":
                case "Rettangolo angoli arrotondati":
                case "角丸長方形":
                case "모서리가 둥근 사각형":
                case "Afgeronde rechthoek":
                case "Retângulo arredondado":
                case "Rundad rektangel":
                case "圆角矩形":
                    orgRowType = OrganizationRowType.LayoutRoundedRectangle;
                    break;
                case "Slide Control":
                case "Seitensteuerelement":
                case "Control deslizable":
                case "Panneau à volets":
                case "Controllo slide":
                case "スライドコントロール":
                case "슬라이드 제어":
                case "Schuifbesturingselement":
                case "Controle de slides":
                case "Glidkontroll":
                case "滑动控件":
                    orgRowType = OrganizationRowType.LayoutSlideControl;
                    break;
                case "Tab Control":
                case "Registersteuerelement":
                case "Control de pestañas":
                case "Panneau à onglets":
                case "Controllo struttura a schede":
                case "タブコントロール":
                case "탭 제어":
                case "Tabbladbesturingselement":
                case "Controle de abas":
                case "Flikkontroll":
                case "选项卡控件":
                    orgRowType = OrganizationRowType.LayoutTabControl;
                    break;
                case "Text":
                case "Texto":
                case "Texte":
                case "Testo":
                case "テキスト":
                case "텍스트":
                case "Tekst":
                case "文本":
                    orgRowType = OrganizationRowType.LayoutText;
                    break;
                case "Web Viewer":
                case "Visualizador Web":
                case "Visualizzatore Web":
                case "Web ビューア":
                case "웹 뷰어":
                case "Webbvisare":
                case "Web 查看器":
                    orgRowType = OrganizationRowType.LayoutWebViewer;
                    break;
                // This label has a single, unlocalized spelling.
                case "PopoverPanel":
                    orgRowType = OrganizationRowType.LayoutPopoverPanel;
                    break;
                // Every part label from here to the end of the list, covering body, headers,
                // footers, summaries, title parts and navigation, maps to the single LayoutPart
                // value, so this result cannot tell one part from another.
                case "Body":
                case "Datenbereich":
                case "Cuerpo":
                case "Corps":
                case "Corpo":
                case "ボディ":
                case "본문":
                case "Hoofdgedeelte":
                case "Huvuddel":
                case "正文":
                case "Header":
                case "Kopfbereich":
                case "Cabecera":
                case "En-tête":
                case "Intestazione":
                case "ヘッダ":
                case "머리말":
                case "Kopgedeelte":
                case "Cabeçalho":
                case "Sidhuvud":
                case "页首":
                case "Footer":
                case "Fußbereich":
                case "Pie de página":
                case "Pied de page":
                case "Piè di pagina":
                case "フッタ":
                case "꼬리말":
                case "Voetgedeelte":
                case "Rodapé":
                case "Sidfot":
                case "页脚":
                case "Leading Grand Summary":
                case "Vorangestelltes Gesamtergebnis":
                case "Sumario general principal":
                case "Récapitulatif d'en-tête":
                case "Riassunto iniziale":
                case "前部総計":
                case "선행 총계":
                case "Generaal resumégedeelte voor":
                case "Resumo geral inicial":
                case "Inledande totalsumma":
                case "前置总计":
                case "Leading Sub-summary":
                case "Vorangestelltes Zwischenergebnis":
                case "Subsumario principal":
                case "Sous-récap. en-tête":
                case "Riassunto parziale iniziale":
                case "前部小計":
                case "선행 소계":
                case "Subresumégedeelte voor":
                case "Sub-resumo inicial":
                case "Inledande delsumma":
                case "前置小计":
                case "Title Header":
                case "Titel-Kopfbereich":
                case "Cabecera inicial":
                case "En-tête initial":
                case "Titolo nell'intestazione":
                case "タイトルヘッダ":
                case "제목 머리말":
                case "Titelkopgedeelte":
                case "Cabeçalho do título":
                case "Titelhuvud":
                case "标题页首":
                case "Title Footer":
                case "Titel-Fußbereich":
                case "Pie de página inicial":
                case "Pied de page initial":
                case "Titolo nel piè di pagina":
                case "タイトルフッタ":
                case "제목 꼬리말":
                case "Titelvoetgedeelte":
                case "Rodapé do título":
                case "Titelfot":
                case "标题页脚":
                case "Trailing Grand Summary":
                case "Nachgestelltes Gesamtergebnis":
                case "Sumario general continuo":
                case "Récapitulatif de pied de page":
                case "Riassunto finale":
                case "後部総計":
                case "후행 총계":
                case "Generaal resumégedeelte na":
                case "Resumo geral final":
                case "Avslutande totalsumma":
                case "后置总计":
                case "Trailing Sub-summary":
                case "Nachgestelltes Zwischenergebnis":
                case "Subsumario continuo":
                case "Sous-récap. pied de page":
                case "Riassunto parziale finale":
                case "後部小計":
                case "후행 소계":
                case "Subresumégedeelte na":
                case "Sub-resumo final":
                case "Avslutande delsumma":
                case "后置小计":
                case "Top Navigation":
                case "Obere Navigation":
                case "Navegación superior":
                case "Navigation de haut de page":
                case "Navigazione superiore":
                case "上部ナビゲーション":
                case "상단 탐색":
                case "Navigatie bovenaan":
                case "Navegação superior":
                case "Övre navigering":
                case "顶部导航":
                case "Bottom Navigation":
                case "Untere Navigation":
                case "Navegación inferior":
                case "Navigation de bas de page":
                case "Navigazione inferiore":
                case "下部ナビゲーション":
                case "하단 탐색":
                case "Navigatie onderaan":
                case "Navegação inferior":
                case "Nedre navigering":
                case "底部导航":
                    orgRowType = OrganizationRowType.LayoutPart;
                    break;
                // Any label not listed yields UNKNOWN rather than an exception.
                default:
                    orgRowType = OrganizationRowType.UNKNOWN;
                    break;
            }
            return orgRowType;
        }

    }
}
