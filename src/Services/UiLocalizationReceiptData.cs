/*
 * Fills a caller-owned dictionary with user-interface text for receipts, printer setup, store
 * branding and connecting from a file. Each key maps to an array of ten strings. Apply makes one
 * call to the private Set helper per key. Set checks that exactly ten strings were given and then
 * stores them under that key. The slot order is fixed by position: every entry lists Russian,
 * Uzbek, English, Turkish, German, French, Spanish, Italian, Azerbaijani and Kazakh text in that
 * order, so a reader selects a language by array index. Keys that already exist are replaced, so
 * calling Apply after other population code overrides those entries.
 */
using System;
using System.Collections.Generic;

namespace AlnoNor.Services;

/// <summary>
/// Holds no state of its own; all data lives in the dictionary passed to Apply, so calling it again
/// rewrites the same keys with newly built arrays.
/// </summary>
internal static class UiLocalizationReceiptData
{
    /// <summary>
    /// Adds or overwrites entries in values but never removes keys or clears the dictionary. The
    /// steps run in source order. If one entry has the wrong count, for example nine strings, Set
    /// throws and Apply stops there: keys written before it are already updated and keys after it
    /// are left untouched. values must not be null, because Set writes through its indexer.
    /// </summary>
    public static void Apply(Dictionary<string, string[]> values)
    {
        // Slots 0 to 9 follow the same language order in every call below, so index 2 is always
        // the English text. Adding a language means extending every entry and the count check in
        // Set together.
        Set(
            values,
            "ReceiptSubtitle",
            "Чек продажи", "Savdo cheki", "Sales receipt", "Satış fişi",
            "Kassenbon", "Reçu de vente", "Recibo de venta",
            "Ricevuta di vendita", "Satış qəbzi", "Сату чегі");
        // Stored already in upper case for each language, including letters such as Turkish İ and
        // Azerbaijani Ə, so no case conversion is needed to show this stamp.
        Set(
            values,
            "ReceiptPaid",
            "ОПЛАЧЕНО", "TO'LANDI", "PAID", "ÖDENDİ", "BEZAHLT", "PAYÉ",
            "PAGADO", "PAGATO", "ÖDƏNİB", "ТӨЛЕНДІ");
        // Labels carry no trailing colon or value; any separator placed between a label and its
        // value has to be added where the receipt is laid out.
        Set(
            values,
            "ReceiptNumberLabel",
            "Номер чека", "Chek raqami", "Receipt no.", "Fiş no.",
            "Belegnr.", "N° du reçu", "N.º de recibo", "N. ricevuta",
            "Qəbz №", "Чек №");
        // English and French both hold "Date". Identical text in two slots is simply stored twice,
        // because Set neither checks for nor merges duplicates.
        Set(
            values,
            "ReceiptDateLabel",
            "Дата", "Sana", "Date", "Tarih", "Datum", "Date", "Fecha",
            "Data", "Tarix", "Күні");
        // Label for the payment line of a receipt, in the same ten-slot order as the other labels.
        Set(
            values,
            "ReceiptPaymentLabel",
            "Оплата", "To'lov", "Payment", "Ödeme", "Zahlung", "Paiement",
            "Pago", "Pagamento", "Ödəniş", "Төлем");
        // Label for the item count, kept separate from ReceiptProductsHeader below, which is the
        // upper-case column heading.
        Set(
            values,
            "ReceiptItemsLabel",
            "Товаров", "Tovarlar", "Items", "Ürünler", "Artikel", "Articles",
            "Artículos", "Articoli", "Məhsullar", "Тауарлар");
        // Column headings for the item table, written in capitals like the paid stamp and the
        // total line.
        Set(
            values,
            "ReceiptProductsHeader",
            "ТОВАРЫ", "TOVARLAR", "PRODUCTS", "ÜRÜNLER", "PRODUKTE", "PRODUITS",
            "PRODUCTOS", "PRODOTTI", "MƏHSULLAR", "ТАУАРЛАР");
        Set(
            values,
            "ReceiptAmountHeader",
            "СУММА", "SUMMA", "AMOUNT", "TUTAR", "BETRAG", "MONTANT", "IMPORTE",
            "IMPORTO", "MƏBLƏĞ", "СОМА");
        // Subtotal, discount and total are three separate keys, so each line of the receipt
        // summary can be translated on its own.
        Set(
            values,
            "ReceiptSubtotal",
            "Подытог", "Oraliq jami", "Subtotal", "Ara toplam", "Zwischensumme",
            "Sous-total", "Subtotal", "Subtotale", "Aralıq cəm", "Аралық сома");
        Set(
            values,
            "ReceiptDiscount",
            "Скидка", "Chegirma", "Discount", "İndirim", "Rabatt", "Remise",
            "Descuento", "Sconto", "Endirim", "Жеңілдік");
        // Upper-case total line. English, French and Spanish all read "TOTAL", which is stored
        // three times.
        Set(
            values,
            "ReceiptTotal",
            "ИТОГО", "JAMI", "TOTAL", "TOPLAM", "GESAMT", "TOTAL", "TOTAL",
            "TOTALE", "CƏMİ", "БАРЛЫҒЫ");
        // Closing thank-you line, in capitals in every language. It is the longest upper-case text
        // here, so it sets how wide a receipt line must be to hold it unbroken.
        Set(
            values,
            "ReceiptThanks",
            "СПАСИБО ЗА ПОКУПКУ", "XARIDINGIZ UCHUN RAHMAT",
            "THANK YOU FOR YOUR PURCHASE", "ALIŞVERİŞİNİZ İÇİN TEŞEKKÜRLER",
            "VIELEN DANK FÜR IHREN EINKAUF", "MERCI POUR VOTRE ACHAT",
            "GRACIAS POR SU COMPRA", "GRAZIE PER IL SUO ACQUISTO",
            "ALIŞINIZ ÜÇÜN TƏŞƏKKÜR EDİRİK", "САТЫП АЛҒАНЫҢЫЗҒА РАҚМЕТ");
        // Mixed-case farewell line printed after the upper-case thank-you line.
        Set(
            values,
            "ReceiptComeAgain",
            "Ждём вас снова", "Yana kutib qolamiz", "See you again", "Yine bekleriz",
            "Bis zum nächsten Mal", "À bientôt", "Hasta pronto", "Arrivederci",
            "Yenə gözləyirik", "Тағы да келіңіз");
        // Copy and Print have no Receipt prefix. Because Set overwrites, any earlier code that
        // wrote these same keys ends up with the texts given here. Turkish and Azerbaijani both
        // read "Kopyala".
        Set(
            values,
            "Copy",
            "Копировать", "Nusxalash", "Copy", "Kopyala", "Kopieren", "Copier",
            "Copiar", "Copia", "Kopyala", "Көшіру");
        Set(
            values,
            "Print",
            "Печать", "Chop etish", "Print", "Yazdır", "Drucken", "Imprimer",
            "Imprimir", "Stampa", "Çap et", "Басып шығару");
        // Hint text with no placeholder, paired with ReceiptSelectionPattern below, which holds
        // the filled-in form.
        Set(
            values,
            "ReceiptSelectionHint",
            "Выберите чек в таблице", "Jadvaldan chekni tanlang",
            "Select a receipt in the table", "Tablodan bir fiş seçin",
            "Wählen Sie einen Beleg in der Tabelle",
            "Sélectionnez un reçu dans le tableau",
            "Seleccione un recibo en la tabla",
            "Seleziona una ricevuta nella tabella", "Cədvəldən qəbz seçin",
            "Кестеден чекті таңдаңыз");
        // Every language keeps the three placeholders {0}, {1} and {2} in the same order,
        // separated by a bullet with two spaces on each side. An edited translation should keep
        // the same placeholder indices as the others, because the values filled in do not depend
        // on the language.
        Set(
            values,
            "ReceiptSelectionPattern",
            "Выбран чек {0}  •  {1}  •  {2}",
            "Tanlangan chek {0}  •  {1}  •  {2}",
            "Selected receipt {0}  •  {1}  •  {2}",
            "Seçili fiş {0}  •  {1}  •  {2}",
            "Ausgewählter Beleg {0}  •  {1}  •  {2}",
            "Reçu sélectionné {0}  •  {1}  •  {2}",
            "Recibo seleccionado {0}  •  {1}  •  {2}",
            "Ricevuta selezionata {0}  •  {1}  •  {2}",
            "Seçilmiş qəbz {0}  •  {1}  •  {2}",
            "Таңдалған чек {0}  •  {1}  •  {2}");
        // Strings are stored exactly as written, including typographic apostrophes such as ’ in
        // the French and Italian slots; Set does not normalize characters.
        Set(
            values,
            "ReceiptCompanyName",
            "Название фирмы на чеке", "Chekdagi firma nomi",
            "Company name on receipt", "Fişteki firma adı",
            "Firmenname auf dem Beleg", "Nom de l’entreprise sur le reçu",
            "Nombre de la empresa en el recibo",
            "Nome dell’azienda sulla ricevuta", "Qəbzdə şirkətin adı",
            "Чектегі компания атауы");
        // Help text shown next to the company-name field. Each slot is a full sentence with no
        // placeholder, unlike the pattern entries.
        Set(
            values,
            "ReceiptCompanyNameHelp",
            "Название и логотип автоматически отображаются в кассе и на печатном чеке",
            "Nom va logotip kassada hamda bosma chekda avtomatik ko‘rinadi",
            "The name and logo appear automatically at checkout and on the printed receipt",
            "Ad ve logo kasada ve basılı fişte otomatik görünür",
            "Name und Logo erscheinen automatisch an der Kasse und auf dem gedruckten Beleg",
            "Le nom et le logo apparaissent automatiquement à la caisse et sur le reçu imprimé",
            "El nombre y el logotipo aparecen automáticamente en caja y en el recibo impreso",
            "Nome e logo appaiono automaticamente alla cassa e sulla ricevuta stampata",
            "Ad və loqo kassada və çap olunmuş qəbzdə avtomatik görünür",
            "Атауы мен логотипі кассада және басып шығарылған чекте автоматты көрінеді");
        // Field label for the store address; the explanatory text follows as a separate key.
        Set(
            values,
            "StoreAddress",
            "Адрес магазина", "Do‘kon manzili", "Store address",
            "Mağaza adresi", "Geschäftsadresse", "Adresse du magasin",
            "Dirección de la tienda", "Indirizzo del negozio",
            "Mağazanın ünvanı", "Дүкен мекенжайы");
        // Help sentences use a dash to join two clauses in most languages, while the Spanish and
        // Italian slots use a colon; each slot is kept as written.
        Set(
            values,
            "StoreAddressHelp",
            "Укажите адрес один раз — он будет напечатан под названием магазина в каждом чеке",
            "Manzilni bir marta kiriting — u har bir chekda do‘kon nomi ostida chiqadi",
            "Enter it once — it will be printed below the store name on every receipt",
            "Bir kez girin — her fişte mağaza adının altında yazdırılır",
            "Einmal eingeben — die Adresse wird auf jedem Beleg unter dem Geschäftsnamen gedruckt",
            "Saisissez-la une fois — elle sera imprimée sous le nom du magasin sur chaque reçu",
            "Introdúzcala una vez: se imprimirá bajo el nombre de la tienda en cada recibo",
            "Inseriscilo una volta: verrà stampato sotto il nome del negozio su ogni ricevuta",
            "Bir dəfə daxil edin — hər qəbzdə mağaza adının altında çap olunacaq",
            "Бір рет енгізіңіз — ол әр чекте дүкен атауының астында басылады");
        // Short help for the branding section, describing both the name and the logo.
        Set(
            values,
            "BrandReceiptHelp",
            "Название и логотип этой кассы и печатного чека",
            "Ushbu kassa va bosma chekning nomi hamda logotipi",
            "Name and logo for this checkout and printed receipt",
            "Bu kasa ve basılı fiş için ad ve logo",
            "Name und Logo für diese Kasse und den gedruckten Beleg",
            "Nom et logo de cette caisse et du reçu imprimé",
            "Nombre y logotipo de esta caja y del recibo impreso",
            "Nome e logo di questa cassa e della ricevuta stampata",
            "Bu kassa və çap qəbzi üçün ad və loqo",
            "Осы касса мен басып шығарылған чекке арналған атау және логотип");
        // Section title for choosing a receipt printer; the help text follows as its own key.
        Set(
            values,
            "ReceiptPrinterTitle",
            "Принтер чека", "Chek printeri", "Receipt printer", "Fiş yazıcısı",
            "Belegdrucker", "Imprimante de reçus", "Impresora de recibos",
            "Stampante ricevute", "Qəbz printeri", "Чек принтері");
        // Long help sentences explaining automatic mode. Their length varies by language, so the
        // space that shows them must allow for the longest slot.
        Set(
            values,
            "ReceiptPrinterHelp",
            "Выберите принтер этого компьютера. Автоматический режим подстраивает чек под драйвер принтера.",
            "Ushbu kompyuter printerini tanlang. Avtomatik rejim chekni printer drayveriga moslaydi.",
            "Choose this computer's printer. Automatic mode fits the receipt to the printer driver.",
            "Bu bilgisayarın yazıcısını seçin. Otomatik mod fişi yazıcı sürücüsüne uyarlar.",
            "Wählen Sie den Drucker dieses Computers. Automatisch passt den Beleg an den Treiber an.",
            "Choisissez l’imprimante de cet ordinateur. Le mode automatique adapte le reçu au pilote.",
            "Elija la impresora de este equipo. El modo automático adapta el recibo al controlador.",
            "Scegli la stampante di questo computer. La modalità automatica adatta la ricevuta al driver.",
            "Bu kompüterin printerini seçin. Avtomatik rejim qəbzi printer drayverinə uyğunlaşdırır.",
            "Осы компьютердің принтерін таңдаңыз. Автоматты режим чекті драйверге бейімдейді.");
        // Label for the printer picker, separate from the printer-section title above.
        Set(
            values,
            "PrinterSelection",
            "Подключённый принтер", "Ulangan printer", "Connected printer",
            "Bağlı yazıcı", "Angeschlossener Drucker", "Imprimante connectée",
            "Impresora conectada", "Stampante collegata", "Qoşulmuş printer",
            "Қосылған принтер");
        // Label for the paper-width choice, whose options are PaperAutomatic, Paper58, Paper80 and
        // PaperA4 below.
        Set(
            values,
            "ReceiptPaperWidth",
            "Ширина бумаги", "Qog'oz kengligi", "Paper width", "Kağıt genişliği",
            "Papierbreite", "Largeur du papier", "Ancho del papel",
            "Larghezza carta", "Kağız eni", "Қағаз ені");
        // SystemPrinterAutomatic and PaperAutomatic below are two different keys: one names an
        // automatic printer choice, the other an automatic paper-width choice.
        Set(
            values,
            "SystemPrinterAutomatic",
            "Системный принтер — автоматически", "Tizim printeri — avtomatik",
            "System printer — automatic", "Sistem yazıcısı — otomatik",
            "Systemdrucker — automatisch",
            "Imprimante système — automatique",
            "Impresora del sistema — automática",
            "Stampante di sistema — automatica", "Sistem printeri — avtomatik",
            "Жүйелік принтер — автоматты");
        // Paper-width option that leaves the width to the printer, listed before the fixed sizes.
        Set(
            values,
            "PaperAutomatic",
            "Автоматически по принтеру", "Printer bo'yicha avtomatik",
            "Automatic from printer", "Yazıcıya göre otomatik",
            "Automatisch vom Drucker", "Automatique selon l’imprimante",
            "Automático según impresora", "Automatico dalla stampante",
            "Printerə görə avtomatik", "Принтер бойынша автоматты");
        // The widths 58 mm, 80 mm and A4 appear only inside display text; these entries hold no
        // numeric values that code could read.
        Set(
            values,
            "Paper58",
            "Кассовая лента 58 мм", "58 mm kassa lentasi", "58 mm receipt roll",
            "58 mm fiş rulosu", "58-mm-Bonrolle", "Rouleau ticket 58 mm",
            "Rollo de 58 mm", "Rotolo 58 mm", "58 mm kassa lenti",
            "58 мм чек таспасы");
        // Same wording as Paper58 with 80 in place of 58 in every slot.
        Set(
            values,
            "Paper80",
            "Кассовая лента 80 мм", "80 mm kassa lentasi", "80 mm receipt roll",
            "80 mm fiş rulosu", "80-mm-Bonrolle", "Rouleau ticket 80 mm",
            "Rollo de 80 mm", "Rotolo 80 mm", "80 mm kassa lenti",
            "80 мм чек таспасы");
        // Option for a standard A4 printer, phrased as a printer type rather than a roll width.
        Set(
            values,
            "PaperA4",
            "Обычный принтер A4", "Oddiy A4 printer", "Standard A4 printer",
            "Standart A4 yazıcı", "Normaler A4-Drucker",
            "Imprimante A4 standard", "Impresora A4 normal",
            "Stampante A4 standard", "Adi A4 printer",
            "Кәдімгі A4 принтері");
        // Button text for a test print, next to the list-refresh action below.
        Set(
            values,
            "TestPrint",
            "Пробная печать", "Sinov chop etish", "Test print", "Test yazdırma",
            "Testdruck", "Impression test", "Impresión de prueba",
            "Stampa di prova", "Sınaq çapı", "Сынақ басып шығару");
        // Button text for refreshing the list of printers.
        Set(
            values,
            "RefreshPrinters",
            "Обновить список", "Ro'yxatni yangilash", "Refresh list",
            "Listeyi yenile", "Liste aktualisieren", "Actualiser la liste",
            "Actualizar lista", "Aggiorna elenco", "Siyahını yenilə",
            "Тізімді жаңарту");
        // A single {0} placeholder, wrapped in the quotation marks each language uses, for example
        // «{0}», “{0}” and „{0}“. Any edit must keep {0} inside the quotes.
        Set(
            values,
            "PrinterNotFound",
            "Принтер «{0}» сейчас не найден. Выберите доступный принтер.",
            "«{0}» printeri topilmadi. Mavjud printerni tanlang.",
            "Printer “{0}” was not found. Choose an available printer.",
            "“{0}” yazıcısı bulunamadı. Kullanılabilir bir yazıcı seçin.",
            "Drucker „{0}“ wurde nicht gefunden. Wählen Sie einen verfügbaren Drucker.",
            "L’imprimante « {0} » est introuvable. Choisissez une imprimante disponible.",
            "No se encontró la impresora «{0}». Elija una impresora disponible.",
            "La stampante «{0}» non è stata trovata. Scegli una stampante disponibile.",
            "«{0}» printeri tapılmadı. Mövcud printeri seçin.",
            "«{0}» принтері табылмады. Қолжетімді принтерді таңдаңыз.");
        // Unlike PrinterNotFound, this message has no placeholder and names Windows literally in
        // every slot.
        Set(
            values,
            "PrinterUnavailable",
            "Windows не дал доступ к выбранному принтеру.",
            "Windows tanlangan printerga ruxsat bermadi.",
            "Windows could not access the selected printer.",
            "Windows seçilen yazıcıya erişemedi.",
            "Windows konnte nicht auf den gewählten Drucker zugreifen.",
            "Windows n’a pas pu accéder à l’imprimante choisie.",
            "Windows no pudo acceder a la impresora seleccionada.",
            "Windows non ha potuto accedere alla stampante selezionata.",
            "Windows seçilmiş printerə giriş vermədi.",
            "Windows таңдалған принтерге қол жеткізе алмады.");
        // Short lowercase status fragment. Its grammatical gender differs between languages: the
        // French, Spanish and Italian forms agree with a feminine noun.
        Set(
            values,
            "NotConnected",
            "не подключён", "ulanmagan", "not connected", "bağlı değil",
            "nicht verbunden", "non connectée", "no conectada", "non collegata",
            "qoşulmayıb", "қосылмаған");
        // {0} sits at the end in every language and receives the count of printers found.
        Set(
            values,
            "PrintersFound",
            "Найдено принтеров: {0}", "Printerlar topildi: {0}",
            "Printers found: {0}", "Bulunan yazıcı: {0}",
            "Gefundene Drucker: {0}", "Imprimantes trouvées : {0}",
            "Impresoras encontradas: {0}", "Stampanti trovate: {0}",
            "Tapılan printerlər: {0}", "Табылған принтерлер: {0}");
        // Shown when no printers were found; it names Windows literally in every slot.
        Set(
            values,
            "NoPrintersFound",
            "Принтеры не найдены — установите драйвер Windows.",
            "Printer topilmadi — Windows drayverini o'rnating.",
            "No printers found — install the Windows driver.",
            "Yazıcı bulunamadı — Windows sürücüsünü yükleyin.",
            "Keine Drucker gefunden — installieren Sie den Windows-Treiber.",
            "Aucune imprimante — installez le pilote Windows.",
            "No se encontraron impresoras — instale el controlador de Windows.",
            "Nessuna stampante — installa il driver Windows.",
            "Printer tapılmadı — Windows drayverini quraşdırın.",
            "Принтер табылмады — Windows драйверін орнатыңыз.");
        // Name used for the item on a test receipt.
        Set(
            values,
            "TestProduct",
            "Тестовый товар", "Sinov mahsuloti", "Test product", "Test ürünü",
            "Testartikel", "Produit test", "Producto de prueba",
            "Prodotto di prova", "Sınaq məhsulu", "Сынақ тауары");
        // Title, help and action for connecting from a file are three separate keys, so each can
        // be placed on its own.
        Set(
            values,
            "CloudQuickConnectTitle",
            "Быстрое подключение", "Tez ulanish", "Quick connection",
            "Hızlı bağlantı", "Schnellverbindung", "Connexion rapide",
            "Conexión rápida", "Connessione rapida", "Sürətli qoşulma",
            "Жылдам қосылу");
        // Help text explaining that the file comes with the license; no placeholder.
        Set(
            values,
            "CloudQuickConnectHelp",
            "Выберите файл, полученный вместе с лицензией",
            "Litsenziya bilan olingan faylni tanlang",
            "Choose the file supplied with the license",
            "Lisansla birlikte verilen dosyayı seçin",
            "Wählen Sie die mit der Lizenz gelieferte Datei",
            "Choisissez le fichier fourni avec la licence",
            "Elija el archivo suministrado con la licencia",
            "Scegli il file fornito con la licenza",
            "Lisenziya ilə verilən faylı seçin",
            "Лицензиямен бірге берілген файлды таңдаңыз");
        // Button text for the connect-from-file action; the last entry that Apply writes.
        Set(
            values,
            "CloudQuickConnectAction",
            "Подключить из файла", "Fayldan ulash", "Connect from file",
            "Dosyadan bağlan", "Aus Datei verbinden", "Connecter depuis un fichier",
            "Conectar desde archivo", "Connetti da file", "Fayldan qoş",
            "Файлдан қосу");
    }

    /// <summary>
    /// Takes the ten strings as a params array. Each call from Apply builds a new array, so no two
    /// keys share one. The array is stored itself, not copied: a caller who passes an existing
    /// array and changes it later also changes the dictionary entry.
    /// </summary>
    private static void Set(
        Dictionary<string, string[]> values,
        string key,
        params string[] translations)
    {
        // Counts only; the contents are not checked. An array of ten strings passes even if some
        // are empty or null, while an array of nine or eleven fails. Calling Set(values, key,
        // null) passes a null array and is rejected here before anything is written.
        if (translations == null || translations.Length != 10)
        {
            // ParamName is "translations" via nameof, and the message says "Receipt" even for keys
            // such as Copy or CloudQuickConnectTitle.
            throw new ArgumentException(
                "Receipt translations must contain 10 languages.",
                nameof(translations));
        }

        // Assigning through the indexer adds a new key or replaces an existing value, where Add
        // would throw on a duplicate key. A null key makes Dictionary throw ArgumentNullException.
        values[key] = translations;
    }
}
