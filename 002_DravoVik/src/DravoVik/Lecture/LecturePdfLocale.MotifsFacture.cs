/*
 * Defines the patterns used to read invoices and quotes written in French, Spanish, English and
 * German. They cover document and order numbers, date and due-date labels, client and field
 * headings, tax identifiers, legal forms, street and postal-code layouts, quantities, amounts,
 * total lines and the lines that end an item table. Most patterns ignore case; ReNifSeul,
 * ReCodePostalMilieu, ReQuantiteDebut, ReCentimes, ReMontantDans, ReMontantCoupe and
 * ReQuantiteFoisPrix are case-sensitive. No pattern sets Multiline, so ^ and $ anchor to the whole
 * input.
 */
using System.Text.RegularExpressions;

namespace DravoVik.Lecture;

public static partial class LecturePdfLocale
{
	/// <summary>
	/// Group 1 is the identifier after a document keyword and an optional number marker or colon,
	/// and it must contain a digit. "Facture n° FA-2023/15" yields "FA-2023/15", while "Invoice:
	/// ABC" fails.
	/// </summary>
	[GeneratedRegex(@"(?:facture|factura|invoice|devis|presupuesto|quote|proforma)\s*(?:n[°ºo]\.?|num(?:[ée]ro)?\.?|#)?\s*[:.]?\s*([A-Z0-9][A-Z0-9\-/_.]*\d[A-Z0-9\-/_]*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReNumero();

	/// <summary>
	/// The negative lookahead rejects due-date wording after the label. So "Date d'échéance",
	/// "Fecha de vencimiento" and "Date limite" fail, while "Fecha:" matches.
	/// </summary>
	[GeneratedRegex(@"\b(?:date|fecha|datum|rechnungsdatum|order\s+time)\b(?!\s*(?:d['’]\s*)?(?:[ée]ch[ée]ance|de\s+vencimiento|limite))", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReLibelleDate();

	[GeneratedRegex(@"[ée]ch[ée]ance|vencimiento|due\s+date|date\s+limite|valable\s+jusqu|validez|v[áa]lido\s+hasta|valid\s+until", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReLibelleEcheance();

	/// <summary>
	/// Group 1 takes the rest of the line after the label and a colon or hyphen: "Objet : Travaux"
	/// gives "Travaux".
	/// </summary>
	[GeneratedRegex(@"^\s*(?:objet|concepto|asunto|subject)\s*[:\-]\s*(.+)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReObjet();

	/// <summary>
	/// The \b after the alternatives stops "client" from matching the start of a longer word such
	/// as "clientèle". A trailing colon is optional.
	/// </summary>
	[GeneratedRegex(@"^\s*(?:datos\s+(?:del\s+)?cliente|direcci[óo]n\s+de\s+(?:facturaci[óo]n|env[íi]o)|adresse\s+de\s+(?:facturation|livraison)|billing\s+address|shipping\s+address|client|cliente|destinataire|factur[ée]\s+[àa]|bill\s+to|adress[ée]\s+[àa])\b\s*:?", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReLibelleClient();

	/// <summary>
	/// The lookahead after the label forbids a following letter or digit, so a label inside a
	/// longer word is skipped. Group 1 has three shapes. "CIF: B12345678" takes the second shape:
	/// B, then 234567 as the separator-and-digit run, then a final 8, giving "B12345678".
	/// </summary>
	[GeneratedRegex(@"\b(?:ust-?id(?:-?nr)?\.?|n\.\s?i\.\s?f\.?|c\.\s?i\.\s?f\.?|dni|nif|cif|nie|iva|siret|siren|n°\s*tva|tva\s*intra\w*|vat(?:\s*no)?)(?![\p{L}\d])\s*[:.]?\s*([A-Z]{2}[A-Z]?\d{7,11}[A-Z0-9]{0,2}|[A-Z]?[\s/\-]?\d[\d./\-]{5,14}[0-9A-Z]|[XYZ][\s\-]?\d{7}[\s\-]?[A-Z])\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReNif();

	/// <summary>
	/// Finds an identifier with no label. A leading "ES" is matched outside group 1, so
	/// "ESB12345678" captures "B12345678". The French form keeps its "FR" prefix inside the group.
	/// </summary>
	[GeneratedRegex(@"\b(?:ES)?([A-HJ-NP-SUVW][-\s]?\d{2}\.?\d{3}\.?\d{2}[0-9A-J]|[XYZ]-?\d{7}-?[A-Z]|\d{2}\.?\d{3}\.?\d{3}-?[A-Z]|FR\s?\d{2}\s?\d{9})\b")]
	private static partial Regex ReNifSeul();

	/// <summary>
	/// Dots and spaces are optional between letters, so both "S.L.U." and "SLU" match, as do whole
	/// words such as "sociedad".
	/// </summary>
	[GeneratedRegex(@"\b(?:s\.?\s?l\.?\s?u?|s\.?\s?a\.?|s\.?\s?[àa]\.?\s?r\.?\s?l\.?|limitada|an[óo]nima|unipersonal|sociedad|sarl|sas|sasu|eurl|ltd|gmbh|inc|llc)\b\.?", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReFormeJuridique();

	/// <summary>
	/// The line may hold only the label, a currency or document word and a colon, with no amount.
	/// "T O T A L" matches; "Total 12,00" fails at $.
	/// </summary>
	[GeneratedRegex(@"^\s*(?:total(?:es)?|t\s?o\s?t\s?a\s?l)\s*(?:€|eur|\(eur\)|factura|facture)?\s*:?\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReTotalSeul();

	/// <summary>
	/// Matches the start of any line that can follow the item rows, such as totals, tax bases,
	/// payment modes and notes. The optional 1–3 digit count is kept only when a total word
	/// follows, so "3 Total" matches.
	/// </summary>
	[GeneratedRegex(@"^\s*(?:\d{1,3}\s+(?=sub\s*-?total|total))?(?:total|importe\s+total|base\s+imp|b\.\s?imponible|neto\s+(?:art|fact)|sub\s*-?total|sous[\s-]total|montant\s+h|desglose|iva\b|tva\b|i\.\s?v\.\s?a|modos?\s+de\s+pagos?|forma\s+de\s+pago|mode\s+de\s+(?:paiement|r[èe]glement)|tasa\s+iva|observaciones|condiciones\s+generales|peso\b|poids\b|cobrado|modalidad|detalle\s+de\s+pagos|precio\s+total|factura\s+pagada|costos?\s+adicion|base\s*:?\s*[\d.,]+\s*€?\s*$|bruto\b.*\bbase\b|base\s+(?:exenta|exonerada|no\s+sujeta)|\d+(?:[.,]\d+)?\s*%\s*iva)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReFinTableau();

	/// <summary>
	/// The first lookahead forbids a letter after the label, so "Nota" does not match as "No". The
	/// second rejects other kinds of number: "Nº de pedido" and "Número de cuenta" fail, while
	/// "Número de factura:" matches.
	/// </summary>
	[GeneratedRegex(@"^\s*(?:n[°ºo]\.?|n[uú]m(?:[ée]ro)?\.?(?:\s+de\s+factura)?|n[úu]mero|invoice\s*(?:no|number|#)|rechnungs?-?(?:nummer|nr\.?)|(?:facture|factura)\s*n[°ºo.]*)(?![\p{L}])(?!\.?\s*(?:de\s+|del\s+|du\s+)?(?:cuenta|pedido|cliente|client|referencia|registro|registraci[oó]n|tel|nif|cif|iva|tva|albar|orden|order|commande|compte|contrat|contrato|siret|siren)\b)\s*:?", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReLibelleNumero();

	/// <summary>
	/// The whole token must be a unit, such as "uds.", "m²", "kg" or "h".
	/// </summary>
	[GeneratedRegex(@"^(?:unid\.?|unidades|uds?\.?|u\.?|m2|m²|ml|m\.l\.|kg|h|horas?|pza\.?|pzas?\.?|pcs?|ens\.?|unit[ée]s?|un\.?)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReUnite();

	[GeneratedRegex(@"^\s*(?:facture|factura|invoice|devis|presupuesto|quote|rechnung)\s*:?\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReTitreDocument();

	/// <summary>
	/// Group 1 is the label itself. The match also consumes a dot, a colon and spaces, so the text
	/// after the match is the field value: "Teléfono: 600" gives "Teléfono" with "600" after it.
	/// </summary>
	[GeneratedRegex(@"^\s*(nombre|nom|name|raz[óo]n\s+social|direcci[óo]n(?:\s+fiscal)?|adresse|address|domicilio(?:\s+fiscal)?|tel[ée]fono|t[ée]l[ée]phone|t[ée]l|contacto|contact|m[óo]vil|e-?mail|correo|dni\s*/\s*nif|dni|nif|cif|nie|fecha|date)\b\.?\s*:?\s*", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReChamp();

	/// <summary>
	/// Checks the start of a label, so "raz" covers "razón social".
	/// </summary>
	[GeneratedRegex(@"^(?:nombre|nom|name|raz)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReChampNom();

	/// <summary>
	/// "direcci" covers both "dirección" and "dirección fiscal".
	/// </summary>
	[GeneratedRegex(@"^(?:direcci|adresse|address|domicilio)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReChampAdresse();

	/// <summary>
	/// The lazy group 1 stops at the last separator before a final five-digit code: "Calle Mayor 3,
	/// 28001" gives "Calle Mayor 3" and "28001". An optional "C.P." and a trailing dot are allowed.
	/// </summary>
	[GeneratedRegex(@"^(.*?)[,\s]+(?:c\.?\s?p\.?\s*)?(\d{5})\.?\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReCodePostalFin();

	/// <summary>
	/// Group 3 must start with a non-digit: "Rue X, 75001 Paris" gives "Rue X", "75001" and
	/// "Paris".
	/// </summary>
	[GeneratedRegex(@"^(.*?)[\s·,\-]+(\d{5})[\s·,\-]+(\D.*)$")]
	private static partial Regex ReCodePostalMilieu();

	/// <summary>
	/// Some short forms need a slash, a space or a word boundary after them, so "Camí" matches but
	/// "Camilo" does not.
	/// </summary>
	[GeneratedRegex(@"^\s*(?:c/|c\.\s|calle|carrer|avda\.?|avenida|av\.|partida|pda\.?|camino|cam[ií]\b|plaza|pza\.?|pl\.|pol(?:[íi]gono)?\.?\s|ctra\.?|carretera|urb\.?\s|urbanizaci[óo]n|paseo|ronda|traves[íi]a|rue|avenue|bd\b|boulevard|chemin|all[ée]e|route|impasse|lieu-dit)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReRue();

	/// <summary>
	/// "2,5 h" gives "2,5" and "h". The rest must start with a non-digit.
	/// </summary>
	[GeneratedRegex(@"^(\d+(?:[.,]\d+)?)\s+(\D.*)$")]
	private static partial Regex ReQuantiteDebut();

	/// <summary>
	/// "12,50" matches and "12,5" does not, since exactly two digits must end the text.
	/// </summary>
	[GeneratedRegex(@"\d[.,]\d{2}$")]
	private static partial Regex ReCentimes();

	/// <summary>
	/// The lookahead rejects a third decimal digit, so "1.234" has no match.
	/// </summary>
	[GeneratedRegex(@"\d[.,]\d{2}(?!\d)")]
	private static partial Regex ReMontantDans();

	/// <summary>
	/// At most 20 non-digits may separate the label from the rate: "Retención IRPF 15%" captures
	/// "15".
	/// </summary>
	[GeneratedRegex(@"\b(?:IRPF|retenci[oó]n)\b\D{0,20}?(\d{1,2}(?:[.,]\d+)?)\s*%", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReRetenueIrpf();

	[GeneratedRegex(@"\b(?:tva|iva|vat|igic|mwst|ust|umsatzsteuer|imp[ôo]t)\b|\bi\.\s?v\.\s?a\.?|desglose", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReTva();

	/// <summary>
	/// Subtotal is rejected when "(inc" follows, so "Subtotal (incl. IVA)" does not count as a
	/// pre-tax total.
	/// </summary>
	[GeneratedRegex(@"\b(?:total\s*h\.?t\.?|total\s+hors\s+tax|base\s+imponible|base\s+imp\.|sub\s*-?total(?!\s*\(?\s*inc)|sous[\s-]total|neto\s+(?:art[íi]culos|factura)|total\.?\s+si\b|total\s+sin\s+iva|total\s+excl(?:uding|\.)?\s+(?:tax|vat)|total\s+neto|importe\s+base|total\s*\(imp(?:uestos)?\.?\s*excl|netto(?:betrag|summe)?\b|zwischensumme)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReTotalHT();

	[GeneratedRegex(@"\b(?:total\s*t\.?t\.?c|net\s+[àa]\s+payer|total\s+a\s+pagar|importe\s+total|total\s+factura|total\s+due|amount\s+due|total\s+tti|total\s+con\s+iva|total\s+a\s+pagar|tot\.\s*factura|total\s+del\s+pedido|precio\s+total|importe\s+a\s+ingresar|montant\s+total|total\s+[àa]\s+payer|montant\s+[àa]\s+payer|\beur\s*:|gesamt(?:betrag|summe)?\b|rechnungsbetrag|endbetrag|brutto(?:betrag)?\b)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReTotalTTC();

	/// <summary>
	/// Group 1 is a name of 3 to 81 characters, with no hyphens, dashes or colons, that ends in
	/// S.A., S.L. or S.L.U. before a registry mention. "Obras Norte, S.L. inscrita" gives "Obras
	/// Norte, S.L.".
	/// </summary>
	[GeneratedRegex(@"([A-ZÁÉÍÓÚÑ0-9][^-–:]{2,80}?,?\s*S\.\s?[AL]\.?(?:\s?U\.?)?)\s*[-–,.]?\s*(?:inscrita|registro\s+mercantil|reg\.?\s*merc|r\.\s?m\.)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReMentionLegale();

	[GeneratedRegex(@"^\s*(?:total(?:es)?|importe|razem|w\s?tym)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReTotal();

	[GeneratedRegex(@"\b(?:total(?:es)?|importe|razem|w\s?tym)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReMotTotal();

	[GeneratedRegex(@"\bbase\s+(?:exenta|exonerada|no\s+sujeta)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReBaseExoneree();

	/// <summary>
	/// Groups 1 and 2 hold the parts either side of a gap inside an amount: "12, 50" gives "2," and
	/// "50".
	/// </summary>
	[GeneratedRegex(@"(\d[.,])\s+(\d{2})(?![\d.,])")]
	private static partial Regex ReMontantCoupe();

	[GeneratedRegex(@"\bimpuestos?\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReImpuestos();

	[GeneratedRegex(@"^\s*(?:cobrado|modalidad|formas?\s+de\s+cobro|detalle\s+de\s+pagos?)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReBlocPaiements();

	[GeneratedRegex(@"^\s*(?:efectivo|met[aá]lico|esp[eè]ces|cash)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReEspeces();

	[GeneratedRegex(@"\bya\s+pagado\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReDejaPaye();

	/// <summary>
	/// The lazy prefix makes group 1 start at the first amount that runs to line end: "Ya cobrado
	/// 1.234,56" gives "1.234,56".
	/// </summary>
	[GeneratedRegex(@"^\s*ya\s+cobrado\b.*?(\d[\d.]*,\d{2})\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReDejaEncaisse();

	[GeneratedRegex(@"^\s*item\s+details?\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReDetailArticles();

	[GeneratedRegex(@"^\s*(?:visa|mastercard|paypal)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex RePaiementCarte();

	[GeneratedRegex(@"^\s*thing\s*s?\s*to\s*note", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReAvisAliexpress();

	/// <summary>
	/// Group 1 may be empty, so "x" alone matches, as do "x3" and "×a".
	/// </summary>
	[GeneratedRegex(@"^[x×]\s*(\d+|[a-z]?)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReFoisQuantite();

	[GeneratedRegex(@"^\s*(?:carga|env[ií]o|gastos\s+de\s+env[ií]o|transporte|portes)\s*:?\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReFraisPort();

	/// <summary>
	/// Only a lowercase x or ×: "2 x 15,90" gives "2" and "15,90", and the price may be negative.
	/// </summary>
	[GeneratedRegex(@"^(\d+(?:[.,]\d+)?)\s*[×x]\s*(-?\d[\d.,]*)$")]
	private static partial Regex ReQuantiteFoisPrix();

	[GeneratedRegex(@"\bneto\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReNeto();

	/// <summary>
	/// The dot matches any character, so "página" and "pagina" both match.
	/// </summary>
	[GeneratedRegex(@"^\s*(?:p.gina|page|seite)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex RePage();

	[GeneratedRegex(@"\bexent[oa]s?\b|\bexon[ée]r[ée]|exempt", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReExonere();

	[GeneratedRegex(@"importe\s+a\s+ingresar|tributos\s*locales|gesti[oó]n?\s+tribut|recaudaci[oó]n|pago\s+telem[aá]tico", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReImpotLocal();

	/// <summary>
	/// Group 1 is an amount with a comma decimal that may be negative, such as "-25,00", taken
	/// after the fixed financing phrase.
	/// </summary>
	[GeneratedRegex(@"Financiado\s+por\s+Amazon\s+(-?\s*[\d.]+,\d{2})", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReFinanceAmazon();

	/// <summary>
	/// "id" may be written with 1 or l in place of i.
	/// </summary>
	[GeneratedRegex(@"^\s*(?:order\s*(?:[i1l]d|no\.?|number|#)|n[°º]?\s*(?:de\s+)?pedido|pedido)\s*:?", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReLibelleCommande();

	[GeneratedRegex(@"^\s*(?:iva|i\.v\.a\.?|tva|vat)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
	private static partial Regex ReLibelleTva();
}
