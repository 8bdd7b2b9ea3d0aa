/*
 * Builds the table of interface strings: Populate writes one entry per key into a dictionary the
 * caller supplies, and each entry is an array of ten translations in a fixed language order. The
 * private Add helper does each single write. Reading the rows themselves, the column order is
 * Russian, Uzbek, English, Turkish, German, French, Spanish, Italian, Azerbaijani and Kazakh, so
 * an array index means the same language in every row. Nothing here picks a language or fills in
 * text. Rows are written in source order, and a later row with the same key replaces an earlier
 * one, as happens to Currency. Placeholders such as {0} stay in the strings for whatever formats
 * them later.
 */
using System.Collections.Generic;
using System.Windows;

namespace AlnoNor.Services;
/// <summary>
/// The class is static and keeps no table of its own. Calling Populate twice on one dictionary
/// rewrites the same keys with new arrays of the same content rather than adding anything. Calling
/// it on two dictionaries gives each its own arrays, because every Add call builds a fresh params
/// array.
/// </summary>
internal static class UiLocalizationData
{
    /// <summary>
    /// Fills values in place and returns nothing. Keys listed below that are already in the
    /// dictionary are overwritten, and keys not listed here are left as they were, since nothing
    /// clears the dictionary first. A null dictionary fails with a NullReferenceException on the
    /// first Add, before any entry is written. Afterwards the dictionary holds one entry per
    /// distinct key below, and the repeated Currency key counts once.
    /// </summary>
    internal static void Populate(Dictionary<string, string[]> values)
    {
        // Every row uses this column order: index 0 Russian, 1 Uzbek in Latin script, 2 English, 3
        // Turkish, 4 German, 5 French, 6 Spanish, 7 Italian, 8 Azerbaijani, 9 Kazakh. A new row
        // must keep this order and the count of ten. Add stores whatever it is given without
        // checking the length, so a shorter row simply has no element at the missing indexes.
        Add(values, "AppSubtitle", "Касса, склад и отчеты магазина", "Do'kon kassasi, ombori va hisobotlari", "Shop cashier, inventory and reports", "Mağaza kasası, stok ve raporlar", "Kasse, Lager und Berichte", "Caisse, stock et rapports", "Caja, inventario e informes", "Cassa, magazzino e report", "Mağaza kassası, anbarı və hesabatları", "Дүкен кассасы, қоймасы және есептері");
        Add(values, "Cashier", "Касса", "Kassa", "Cashier", "Kasa", "Kasse", "Caisse", "Caja", "Cassa", "Kassa", "Касса");
        // The key names a slot, not its text: Products holds the word for stock or warehouse
        // (Склад, Inventory), while the Items row below holds the word for goods. A lookup has to
        // use these exact key strings whatever the text says.
        Add(values, "Products", "Склад", "Ombor", "Inventory", "Stok", "Lager", "Stock", "Inventario", "Magazzino", "Anbar", "Қойма");
        Add(values, "Sales", "Продажи", "Sotuvlar", "Sales", "Satışlar", "Verkäufe", "Ventes", "Ventas", "Vendite", "Satışlar", "Сатылымдар");
        Add(values, "Items", "Товары", "Tovarlar", "Products", "Ürünler", "Produkte", "Produits", "Productos", "Prodotti", "Məhsullar", "Тауарлар");
        // {0} is a composite-format item. If this string goes through string.Format with a count
        // of 42, the English column becomes "Products total: 42". The French column becomes
        // "Produits au total : 42", keeping the space French puts before the colon.
        Add(values, "ProductsCount", "Всего товаров: {0}", "Jami tovarlar: {0}", "Products total: {0}", "Toplam ürün: {0}", "Produkte gesamt: {0}", "Produits au total : {0}", "Productos totales: {0}", "Prodotti totali: {0}", "Cəmi məhsul: {0}", "Барлық тауар: {0}");
        Add(values, "LowStock", "Низких остатков: {0}", "Kam qolgan tovarlar: {0}", "Low stock items: {0}", "Azalan stok: {0}", "Niedriger Bestand: {0}", "Stock faible : {0}", "Stock bajo: {0}", "Scorte basse: {0}", "Az qalan məhsul: {0}", "Аз қалды: {0}");
        Add(values, "BarcodeHint", "Enter добавляет товар по штрихкоду", "Shtrixkod uchun Enter tovar qo'shadi", "Press Enter to add by barcode", "Barkodla eklemek için Enter'a basın", "Enter drücken, um per Barcode hinzuzufügen", "Appuyez sur Entrée pour ajouter par code-barres", "Pulse Enter para añadir por código de barras", "Premi Invio per aggiungere dal codice a barre", "Ştrixkodla əlavə etmək üçün Enter basın", "Штрихкодпен қосу үшін Enter басыңыз");
        Add(values, "SelectToCart", "Выберите товар мышью, чтобы добавить в корзину", "Tovarni savatga qo'shish uchun tanlang", "Select a product to add it to the cart", "Sepete eklemek için bir ürün seçin", "Produkt zum Warenkorb hinzufügen", "Sélectionnez un produit à ajouter au panier", "Seleccione un producto para añadirlo al carrito", "Seleziona un prodotto da aggiungere al carrello", "Səbətə əlavə etmək üçün məhsul seçin", "Себетке қосу үшін тауарды таңдаңыз");
        Add(values, "QuickActions", "Быстрые действия", "Tezkor amallar", "Quick actions", "Hızlı işlemler", "Schnellaktionen", "Actions rapides", "Acciones rápidas", "Azioni rapide", "Sürətli əməliyyatlar", "Жылдам әрекеттер");
        Add(values, "AddProduct", "Добавить товар", "Tovar qo'shish", "Add product", "Ürün ekle", "Produkt hinzufügen", "Ajouter un produit", "Añadir producto", "Aggiungi prodotto", "Məhsul əlavə et", "Тауар қосу");
        Add(values, "RefreshStock", "Обновить склад", "Omborni yangilash", "Refresh stock", "Stoku yenile", "Bestand aktualisieren", "Actualiser le stock", "Actualizar stock", "Aggiorna scorte", "Anbarı yenilə", "Қойманы жаңарту");
        Add(values, "ShowLowStock", "Низкие остатки", "Kam qoldiq", "Low stock", "Azalan stok", "Niedriger Bestand", "Stock faible", "Stock bajo", "Scorte basse", "Az qalan", "Аз қалды");
        // In rows like this one, only the first three columns differ. Indexes 3 to 9 repeat the
        // English string, so Turkish through Kazakh show English text for this key. Replacing one
        // of those copies changes only that one language.
        Add(values, "LowStockListTitle", "Низкие остатки", "Kam qolgan tovarlar", "Low stock items", "Low stock items", "Low stock items", "Low stock items", "Low stock items", "Low stock items", "Low stock items", "Low stock items");
        Add(values, "LowStockListEmpty", "Низких остатков нет", "Kam qolgan tovar yo'q", "No low stock items", "No low stock items", "No low stock items", "No low stock items", "No low stock items", "No low stock items", "No low stock items", "No low stock items");
        Add(values, "Cart", "Корзина", "Savat", "Cart", "Sepet", "Warenkorb", "Panier", "Carrito", "Carrello", "Səbət", "Себет");
        Add(values, "CartEmpty", "Корзина пуста", "Savat bo'sh", "Cart is empty", "Sepet boş", "Warenkorb ist leer", "Panier vide", "Carrito vacío", "Carrello vuoto", "Səbət boşdur", "Себет бос");
        // Two items, {0} and {1}, have the same meaning in every column, because all languages use
        // the same indexes. With 3 and 7 the English column reads "Lines: 3 | Items: 7". Under
        // string.Format, supplying only one argument throws a FormatException because {1} has no
        // argument to read.
        Add(values, "CartStatus", "Позиций: {0} | Товаров: {1}", "Pozitsiya: {0} | Tovarlar: {1}", "Lines: {0} | Items: {1}", "Lines: {0} | Items: {1}", "Lines: {0} | Items: {1}", "Lines: {0} | Items: {1}", "Lines: {0} | Items: {1}", "Lines: {0} | Items: {1}", "Lines: {0} | Items: {1}", "Lines: {0} | Items: {1}");
        Add(values, "Cash", "Наличные", "Naqd", "Cash", "Nakit", "Bar", "Espèces", "Efectivo", "Contanti", "Nağd", "Қолма-қол");
        Add(values, "Card", "Карта", "Karta", "Card", "Kart", "Karte", "Carte", "Tarjeta", "Carta", "Kart", "Карта");
        Add(values, "Total", "Итого", "Jami", "Total", "Toplam", "Gesamt", "Total", "Total", "Totale", "Cəmi", "Барлығы");
        Add(values, "EmptyCartHelp", "Добавьте товар сканером или выбором из списка", "Skaner yoki ro'yxatdan tovar qo'shing", "Add a product with scanner or from the list", "Add a product with scanner or from the list", "Add a product with scanner or from the list", "Add a product with scanner or from the list", "Add a product with scanner or from the list", "Add a product with scanner or from the list", "Add a product with scanner or from the list", "Add a product with scanner or from the list");
        Add(values, "DeleteOne", "Удалить 1 шт.", "1 dona o'chirish", "Remove 1", "1 adet sil", "1 entfernen", "Retirer 1", "Quitar 1", "Rimuovi 1", "1 ədəd sil", "1 дананы жою");
        Add(values, "Clear", "Очистить", "Tozalash", "Clear", "Temizle", "Leeren", "Vider", "Vaciar", "Svuota", "Təmizlə", "Тазалау");
        Add(values, "Name", "Название", "Nomi", "Name", "Ad", "Name", "Nom", "Nombre", "Nome", "Ad", "Атауы");
        Add(values, "Barcode", "Штрихкод", "Shtrixkod", "Barcode", "Barkod", "Barcode", "Code-barres", "Código", "Codice", "Ştrixkod", "Штрихкод");
        Add(values, "Price", "Цена", "Narx", "Price", "Fiyat", "Preis", "Prix", "Precio", "Prezzo", "Qiymət", "Баға");
        Add(values, "Stock", "Остаток", "Qoldiq", "Stock", "Stok", "Bestand", "Stock", "Stock", "Scorte", "Qalıq", "Қалдық");
        Add(values, "Qty", "Кол.", "Soni", "Qty", "Adet", "Menge", "Qté", "Cant.", "Qtà", "Say", "Саны");
        Add(values, "Amount", "Сумма", "Summa", "Amount", "Tutar", "Betrag", "Montant", "Importe", "Importo", "Məbləğ", "Сома");
        Add(values, "Payment", "Оплата", "To'lov", "Payment", "Ödeme", "Zahlung", "Paiement", "Pago", "Pagamento", "Ödəniş", "Төлем");
        Add(values, "Date", "Дата", "Sana", "Date", "Tarih", "Datum", "Date", "Fecha", "Data", "Tarix", "Күн");
        // This row stores a money unit label under Currency. The key is added again further down
        // with the word for currency itself. Add assigns through the indexer, so that later row
        // replaces this one, and these label values are not in the dictionary once Populate
        // returns.
        Add(values, "Currency", "сум", "so'm", "UZS", "UZS", "UZS", "UZS", "UZS", "UZS", "UZS", "UZS");
        Add(values, "ProductEnded", "Товар закончился на складе", "Tovar omborda tugagan", "Product is out of stock", "Product is out of stock", "Product is out of stock", "Product is out of stock", "Product is out of stock", "Product is out of stock", "Product is out of stock", "Product is out of stock");
        Add(values, "MaxInCart", "В корзине уже максимальное количество товара: {0}", "Savatda bu tovarning maksimal soni bor: {0}", "Maximum quantity is already in the cart: {0}", "Maximum quantity is already in the cart: {0}", "Maximum quantity is already in the cart: {0}", "Maximum quantity is already in the cart: {0}", "Maximum quantity is already in the cart: {0}", "Maximum quantity is already in the cart: {0}", "Maximum quantity is already in the cart: {0}", "Maximum quantity is already in the cart: {0}");
        // CartIsEmpty is a separate entry from CartEmpty even where the wording matches. A
        // translation edited in one row must also be edited in the other if both should keep
        // reading the same.
        Add(values, "CartIsEmpty", "Корзина пустая", "Savat bo'sh", "Cart is empty", "Cart is empty", "Cart is empty", "Cart is empty", "Cart is empty", "Cart is empty", "Cart is empty", "Cart is empty");
        Add(values, "ProductNotFound", "Товар с таким штрихкодом не найден", "Bu shtrixkod bilan tovar topilmadi", "No product found with this barcode", "No product found with this barcode", "No product found with this barcode", "No product found with this barcode", "No product found with this barcode", "No product found with this barcode", "No product found with this barcode", "No product found with this barcode");
        // ProductNotFound above has no placeholder, while this key needs one argument. Under
        // string.Format an extra argument given to the first is ignored, but leaving out the
        // argument for this one throws.
        Add(values, "ProductNotFoundByName", "Товар не найден: {0}", "Tovar topilmadi: {0}", "Product not found: {0}", "Product not found: {0}", "Product not found: {0}", "Product not found: {0}", "Product not found: {0}", "Product not found: {0}", "Product not found: {0}", "Product not found: {0}");
        Add(values, "NotEnoughStock", "Недостаточно товара на складе: {0}", "Omborda tovar yetarli emas: {0}", "Not enough stock: {0}", "Not enough stock: {0}", "Not enough stock: {0}", "Not enough stock: {0}", "Not enough stock: {0}", "Not enough stock: {0}", "Not enough stock: {0}", "Not enough stock: {0}");
        Add(values, "ReceiptTitle", "Чек", "Chek", "Receipt", "Receipt", "Receipt", "Receipt", "Receipt", "Receipt", "Receipt", "Receipt");
        Add(values, "SaleSaved", "Продажа сохранена", "Sotuv saqlandi", "Sale saved", "Sale saved", "Sale saved", "Sale saved", "Sale saved", "Sale saved", "Sale saved", "Sale saved");
        Add(values, "PaymentLine", "Оплата: {0}", "To'lov: {0}", "Payment: {0}", "Payment: {0}", "Payment: {0}", "Payment: {0}", "Payment: {0}", "Payment: {0}", "Payment: {0}", "Payment: {0}");
        // The placeholder has no format specifier. A date passed straight in is therefore rendered
        // by its default ToString under the current culture, unless the caller formats it to text
        // first.
        Add(values, "DateLine", "Дата: {0}", "Sana: {0}", "Date: {0}", "Date: {0}", "Date: {0}", "Date: {0}", "Date: {0}", "Date: {0}", "Date: {0}", "Date: {0}");
        Add(values, "ProductsSubtitle", "Товары, остатки и штрихкоды", "Tovarlar, qoldiq va shtrixkodlar", "Products, stock and barcodes", "Products, stock and barcodes", "Products, stock and barcodes", "Products, stock and barcodes", "Products, stock and barcodes", "Products, stock and barcodes", "Products, stock and barcodes", "Products, stock and barcodes");
        Add(values, "Refresh", "Обновить", "Yangilash", "Refresh", "Yenile", "Aktualisieren", "Actualiser", "Actualizar", "Aggiorna", "Yenilə", "Жаңарту");
        Add(values, "Add", "Добавить", "Qo'shish", "Add", "Ekle", "Hinzufügen", "Ajouter", "Añadir", "Aggiungi", "Əlavə et", "Қосу");
        Add(values, "Edit", "Изменить", "O'zgartirish", "Edit", "Düzenle", "Bearbeiten", "Modifier", "Editar", "Modifica", "Dəyiş", "Өзгерту");
        Add(values, "Delete", "Удалить", "O'chirish", "Delete", "Sil", "Löschen", "Supprimer", "Eliminar", "Elimina", "Sil", "Жою");
        Add(values, "SearchProductTooltip", "Поиск по названию или штрихкоду", "Nomi yoki shtrixkod bo'yicha qidirish", "Search by name or barcode", "Search by name or barcode", "Search by name or barcode", "Search by name or barcode", "Search by name or barcode", "Search by name or barcode", "Search by name or barcode", "Search by name or barcode");
        Add(values, "NoProducts", "Товаров пока нет", "Hozircha tovar yo'q", "No products yet", "No products yet", "No products yet", "No products yet", "No products yet", "No products yet", "No products yet", "No products yet");
        Add(values, "NoProductsHelp", "Нажмите Добавить или отсканируйте новый штрихкод", "Qo'shish tugmasini bosing yoki yangi shtrixkod skanerlang", "Click Add or scan a new barcode", "Click Add or scan a new barcode", "Click Add or scan a new barcode", "Click Add or scan a new barcode", "Click Add or scan a new barcode", "Click Add or scan a new barcode", "Click Add or scan a new barcode", "Click Add or scan a new barcode");
        Add(values, "SelectDelete", "Выберите товар для удаления", "O'chirish uchun tovar tanlang", "Select a product to delete", "Select a product to delete", "Select a product to delete", "Select a product to delete", "Select a product to delete", "Select a product to delete", "Select a product to delete", "Select a product to delete");
        Add(values, "ConfirmDeleteTitle", "Подтвердите", "Tasdiqlang", "Confirm", "Confirm", "Confirm", "Confirm", "Confirm", "Confirm", "Confirm", "Confirm");
        // In the Uzbek column {0} comes first, while the other columns put it after the verb.
        // Composite formatting places items by index, not by position, so one argument fills both
        // shapes: a name Tea gives "Tea o'chirilsinmi?" and "Delete Tea?".
        Add(values, "ConfirmDelete", "Удалить {0}?", "{0} o'chirilsinmi?", "Delete {0}?", "Delete {0}?", "Delete {0}?", "Delete {0}?", "Delete {0}?", "Delete {0}?", "Delete {0}?", "Delete {0}?");
        Add(values, "SelectEdit", "Выберите товар для редактирования", "O'zgartirish uchun tovar tanlang", "Select a product to edit", "Select a product to edit", "Select a product to edit", "Select a product to edit", "Select a product to edit", "Select a product to edit", "Select a product to edit", "Select a product to edit");
        Add(values, "ProductNotFoundDb", "Не удалось найти товар в базе.", "Tovar bazadan topilmadi.", "Could not find product in database.", "Could not find product in database.", "Could not find product in database.", "Could not find product in database.", "Could not find product in database.", "Could not find product in database.", "Could not find product in database.", "Could not find product in database.");
        Add(values, "Product", "Товар", "Tovar", "Product", "Product", "Product", "Product", "Product", "Product", "Product", "Product");
        Add(values, "ProductCard", "Карточка товара", "Tovar kartasi", "Product card", "Product card", "Product card", "Product card", "Product card", "Product card", "Product card", "Product card");
        Add(values, "Quantity", "Количество", "Miqdor", "Quantity", "Quantity", "Quantity", "Quantity", "Quantity", "Quantity", "Quantity", "Quantity");
        Add(values, "Cancel", "Отмена", "Bekor qilish", "Cancel", "Cancel", "Cancel", "Cancel", "Cancel", "Cancel", "Cancel", "Cancel");
        Add(values, "Save", "Сохранить", "Saqlash", "Save", "Save", "Save", "Save", "Save", "Save", "Save", "Save");
        Add(values, "EditProduct", "Редактировать товар", "Tovarni o'zgartirish", "Edit product", "Edit product", "Edit product", "Edit product", "Edit product", "Edit product", "Edit product", "Edit product");
        Add(values, "SalesReport", "Отчет продаж", "Sotuv hisoboti", "Sales report", "Sales report", "Sales report", "Sales report", "Sales report", "Sales report", "Sales report", "Sales report");
        Add(values, "SalesSubtitle", "Контроль выручки, оплат и истории продаж", "Tushum, to'lovlar va sotuv tarixini nazorat qilish", "Track revenue, payments and sales history", "Track revenue, payments and sales history", "Track revenue, payments and sales history", "Track revenue, payments and sales history", "Track revenue, payments and sales history", "Track revenue, payments and sales history", "Track revenue, payments and sales history", "Track revenue, payments and sales history");
        Add(values, "SearchSalesTooltip", "Поиск по товару или оплате", "Tovar yoki to'lov bo'yicha qidirish", "Search by product or payment", "Search by product or payment", "Search by product or payment", "Search by product or payment", "Search by product or payment", "Search by product or payment", "Search by product or payment", "Search by product or payment");
        Add(values, "Today", "Сегодня", "Bugun", "Today", "Today", "Today", "Today", "Today", "Today", "Today", "Today");
        Add(values, "ExportCsv", "Экспорт CSV", "CSV eksport", "Export CSV", "Export CSV", "Export CSV", "Export CSV", "Export CSV", "Export CSV", "Export CSV", "Export CSV");
        Add(values, "Backup", "Резерв", "Zaxira", "Backup", "Backup", "Backup", "Backup", "Backup", "Backup", "Backup", "Backup");
        Add(values, "Restore", "Восстановить", "Tiklash", "Restore", "Restore", "Restore", "Restore", "Restore", "Restore", "Restore", "Restore");
        Add(values, "SelectBackup", "Выберите резервную копию", "Zaxira nusxani tanlang", "Select backup", "Select backup", "Select backup", "Select backup", "Select backup", "Select backup", "Select backup", "Select backup");
        // A whole confirmation paragraph is stored as one string per column with no placeholders.
        // A literal brace added to text like this would need doubling ({{ or }}) to come through
        // string.Format unchanged.
        Add(values, "RestoreConfirm", "Восстановление заменит текущую базу данных. Перед заменой программа автоматически сохранит копию текущей базы. Продолжить?", "Tiklash joriy bazani almashtiradi. Almashtirishdan oldin dastur joriy bazaning nusxasini saqlaydi. Davom etilsinmi?", "Restore will replace the current database. The app will save a copy of the current database before replacing it. Continue?", "Restore will replace the current database. The app will save a copy of the current database before replacing it. Continue?", "Restore will replace the current database. The app will save a copy of the current database before replacing it. Continue?", "Restore will replace the current database. The app will save a copy of the current database before replacing it. Continue?", "Restore will replace the current database. The app will save a copy of the current database before replacing it. Continue?", "Restore will replace the current database. The app will save a copy of the current database before replacing it. Continue?", "Restore will replace the current database. The app will save a copy of the current database before replacing it. Continue?", "Restore will replace the current database. The app will save a copy of the current database before replacing it. Continue?");
        Add(values, "RestoreCreated", "База восстановлена. Копия прежней базы сохранена: {0}", "Baza tiklandi. Oldingi baza nusxasi saqlandi: {0}", "Database restored. Previous database copy saved: {0}", "Database restored. Previous database copy saved: {0}", "Database restored. Previous database copy saved: {0}", "Database restored. Previous database copy saved: {0}", "Database restored. Previous database copy saved: {0}", "Database restored. Previous database copy saved: {0}", "Database restored. Previous database copy saved: {0}", "Database restored. Previous database copy saved: {0}");
        // Four items, {0} to {3}, stand for products, sales, archived customers and archived
        // debts, in that order in every column. With 120, 560, 3 and 8 the English text reads
        // "Legacy database migrated. Products: 120. Sales: 560. Archived customers: 3. Archived
        // debts: 8.". A language that wants a different order must move the item indexes within
        // its own string, not change the argument order.
        Add(values, "LegacyRestoreCreated", "Старая база успешно перенесена. Товаров: {0}. Продаж: {1}. Клиентов в архиве: {2}. Долгов в архиве: {3}.", "Eski baza ko'chirildi. Tovarlar: {0}. Sotuvlar: {1}. Arxivdagi mijozlar: {2}. Arxivdagi qarzlar: {3}.", "Legacy database migrated. Products: {0}. Sales: {1}. Archived customers: {2}. Archived debts: {3}.", "Legacy database migrated. Products: {0}. Sales: {1}. Archived customers: {2}. Archived debts: {3}.", "Legacy database migrated. Products: {0}. Sales: {1}. Archived customers: {2}. Archived debts: {3}.", "Legacy database migrated. Products: {0}. Sales: {1}. Archived customers: {2}. Archived debts: {3}.", "Legacy database migrated. Products: {0}. Sales: {1}. Archived customers: {2}. Archived debts: {3}.", "Legacy database migrated. Products: {0}. Sales: {1}. Archived customers: {2}. Archived debts: {3}.", "Legacy database migrated. Products: {0}. Sales: {1}. Archived customers: {2}. Archived debts: {3}.", "Legacy database migrated. Products: {0}. Sales: {1}. Archived customers: {2}. Archived debts: {3}.");
        Add(values, "RestoreError", "Ошибка восстановления: {0}", "Tiklashda xato: {0}", "Restore error: {0}", "Restore error: {0}", "Restore error: {0}", "Restore error: {0}", "Restore error: {0}", "Restore error: {0}", "Restore error: {0}", "Restore error: {0}");
        // {0} is filled with a file path here. Backslashes, colons and dots in a path pass through
        // composite formatting unchanged; only braces have special meaning.
        Add(values, "BackupFileNotFound", "Файл резервной копии не найден: {0}", "Zaxira fayli topilmadi: {0}", "Backup file not found: {0}", "Backup file not found: {0}", "Backup file not found: {0}", "Backup file not found: {0}", "Backup file not found: {0}", "Backup file not found: {0}", "Backup file not found: {0}", "Backup file not found: {0}");
        Add(values, "BackupNoDatabase", "В архиве не найден файл базы данных.", "Arxiv ichida baza fayli topilmadi.", "No database file was found inside the archive.", "No database file was found inside the archive.", "No database file was found inside the archive.", "No database file was found inside the archive.", "No database file was found inside the archive.", "No database file was found inside the archive.", "No database file was found inside the archive.", "No database file was found inside the archive.");
        Add(values, "BackupInvalidDatabase", "Файл не похож на базу AlnoNor.", "Fayl AlnoNor bazasiga o'xshamaydi.", "This file does not look like a AlnoNor database.", "This file does not look like a AlnoNor database.", "This file does not look like a AlnoNor database.", "This file does not look like a AlnoNor database.", "This file does not look like a AlnoNor database.", "This file does not look like a AlnoNor database.", "This file does not look like a AlnoNor database.", "This file does not look like a AlnoNor database.");
        // Unlike ProductsCount, SalesCount has no placeholder. It is a bare label, so any number
        // shown beside it has to be joined outside this string.
        Add(values, "SalesCount", "Продаж", "Sotuvlar", "Sales", "Sales", "Sales", "Sales", "Sales", "Sales", "Sales", "Sales");
        Add(values, "NoExportData", "Нет данных для экспорта", "Eksport uchun ma'lumot yo'q", "No data to export", "No data to export", "No data to export", "No data to export", "No data to export", "No data to export", "No data to export", "No data to export");
        Add(values, "SaveReport", "Сохранить отчет продаж", "Sotuv hisobotini saqlash", "Save sales report", "Save sales report", "Save sales report", "Save sales report", "Save sales report", "Save sales report", "Save sales report", "Save sales report");
        Add(values, "ReportSaved", "Отчет сохранен: {0}", "Hisobot saqlandi: {0}", "Report saved: {0}", "Report saved: {0}", "Report saved: {0}", "Report saved: {0}", "Report saved: {0}", "Report saved: {0}", "Report saved: {0}", "Report saved: {0}");
        Add(values, "DbNotFound", "Файл базы данных не найден: {0}", "Baza fayli topilmadi: {0}", "Database file not found: {0}", "Database file not found: {0}", "Database file not found: {0}", "Database file not found: {0}", "Database file not found: {0}", "Database file not found: {0}", "Database file not found: {0}", "Database file not found: {0}");
        Add(values, "SaveBackup", "Сохранить резервную копию", "Zaxira nusxani saqlash", "Save backup", "Save backup", "Save backup", "Save backup", "Save backup", "Save backup", "Save backup", "Save backup");
        Add(values, "BackupCreated", "Резервная копия создана: {0}", "Zaxira nusxa yaratildi: {0}", "Backup created: {0}", "Backup created: {0}", "Backup created: {0}", "Backup created: {0}", "Backup created: {0}", "Backup created: {0}", "Backup created: {0}", "Backup created: {0}");
        Add(values, "BackupError", "Ошибка при создании резервной копии: {0}", "Zaxira yaratishda xato: {0}", "Backup error: {0}", "Backup error: {0}", "Backup error: {0}", "Backup error: {0}", "Backup error: {0}", "Backup error: {0}", "Backup error: {0}", "Backup error: {0}");
        Add(values, "SaveProductError", "Ошибка при сохранении товара: {0}", "Tovarni saqlashda xato: {0}", "Product save error: {0}", "Product save error: {0}", "Product save error: {0}", "Product save error: {0}", "Product save error: {0}", "Product save error: {0}", "Product save error: {0}", "Product save error: {0}");
        Add(values, "DuplicateBarcode", "Товар с таким штрихкодом уже существует.", "Bunday shtrixkodli tovar mavjud.", "A product with this barcode already exists.", "A product with this barcode already exists.", "A product with this barcode already exists.", "A product with this barcode already exists.", "A product with this barcode already exists.", "A product with this barcode already exists.", "A product with this barcode already exists.", "A product with this barcode already exists.");
        Add(values, "DuplicateBarcodeOther", "Другой товар с таким штрихкодом уже существует.", "Bunday shtrixkodli boshqa tovar mavjud.", "Another product with this barcode already exists.", "Another product with this barcode already exists.", "Another product with this barcode already exists.", "Another product with this barcode already exists.", "Another product with this barcode already exists.", "Another product with this barcode already exists.", "Another product with this barcode already exists.", "Another product with this barcode already exists.");
        Add(values, "NameRequired", "Название обязательно", "Nomi majburiy", "Name is required", "Name is required", "Name is required", "Name is required", "Name is required", "Name is required", "Name is required", "Name is required");
        Add(values, "BarcodeRequired", "Штрихкод обязателен", "Shtrixkod majburiy", "Barcode is required", "Barcode is required", "Barcode is required", "Barcode is required", "Barcode is required", "Barcode is required", "Barcode is required", "Barcode is required");
        Add(values, "InvalidPrice", "Неверная цена", "Narx noto'g'ri", "Invalid price", "Invalid price", "Invalid price", "Invalid price", "Invalid price", "Invalid price", "Invalid price", "Invalid price");
        Add(values, "InvalidQuantity", "Неверное количество", "Miqdor noto'g'ri", "Invalid quantity", "Invalid quantity", "Invalid quantity", "Invalid quantity", "Invalid quantity", "Invalid quantity", "Invalid quantity", "Invalid quantity");
        // From this row on, each column again has its own wording instead of copying the English
        // column. Where two languages share a word, such as Ayarlar in Turkish and Azerbaijani,
        // that is the text itself, not a fallback.
        Add(values, "Settings", "Настройки", "Sozlamalar", "Settings", "Ayarlar", "Einstellungen", "Paramètres", "Ajustes", "Impostazioni", "Ayarlar", "Баптаулар");
        Add(values, "SettingsSubtitle", "Настройте рабочее место и параметры магазина", "Ish joyi va do'kon parametrlarini sozlang", "Configure your workspace and store", "Çalışma alanınızı yapılandırın", "Arbeitsplatz konfigurieren", "Configurer votre espace de travail", "Configure su espacio de trabajo", "Configura la postazione di lavoro", "İş yerini sazlayın", "Жұмыс орнын баптаңыз");
        Add(values, "Theme", "Режим интерфейса", "Interfeys rejimi", "Theme", "Tema", "Design", "Thème", "Tema", "Tema", "Mövzu", "Тақырып");
        Add(values, "ThemeHelp", "Выберите светлое или полноценное тёмное оформление", "Yorug' yoki qorong'i ko'rinishni tanlang", "Choose light or dark appearance", "Görünümü seçin", "Darstellung auswählen", "Choisir l'apparence", "Elija la apariencia", "Scegli l'aspetto", "Görünüşü seçin", "Көріністі таңдаңыз");
        // Casing is stored exactly as written: the first three columns are in upper case and the
        // rest are not. Nothing in this class changes case, so a uniform look depends on the
        // strings themselves or on whatever displays them.
        Add(values, "Light", "СВЕТЛАЯ", "YORUG'", "LIGHT", "Açık", "Hell", "Clair", "Claro", "Chiaro", "İşıqlı", "Жарық");
        Add(values, "Dark", "ТЁМНАЯ", "QORONG'I", "DARK", "Koyu", "Dunkel", "Sombre", "Oscuro", "Scuro", "Tünd", "Қараңғы");
        Add(values, "Language", "Язык", "Til", "Language", "Dil", "Sprache", "Langue", "Idioma", "Lingua", "Dil", "Тіл");
        Add(values, "LanguageHelp", "Язык интерфейса", "Interfeys tili", "Interface language", "Arayüz dili", "Sprache der Oberfläche", "Langue de l'interface", "Idioma de la interfaz", "Lingua dell'interfaccia", "İnterfeys dili", "Интерфейс тілі");
        Add(values, "LanguageSearchPlaceholder", "Найти язык", "Tilni qidiring", "Search language", "Dil ara", "Sprache suchen", "Rechercher une langue", "Buscar idioma", "Cerca lingua", "Dil axtarın", "Тілді іздеу");
        // This second Currency row is the one that remains, because the indexer overwrites the
        // value stored by the earlier row. Moving this row above the earlier one would reverse
        // which set of ten values the key ends up with.
        Add(values, "Currency", "Валюта", "Valyuta", "Currency", "Para birimi", "Währung", "Devise", "Moneda", "Valuta", "Valyuta", "Валюта");
        Add(values, "CurrencyHelp", "Формат отображения денежных сумм", "Pul summalarini ko'rsatish formati", "Money display format", "Tutar gösterim biçimi", "Anzeigeformat für Beträge", "Format d'affichage des montants", "Formato de importes", "Formato degli importi", "Məbləğlərin göstəriş formatı", "Сомаларды көрсету пішімі");
        Add(values, "CurrencySearchPlaceholder", "Поиск валюты или кода", "Valyuta yoki kodni qidiring", "Search currency or code", "Para birimi veya kod ara", "Währung oder Code suchen", "Rechercher devise ou code", "Buscar moneda o código", "Cerca valuta o codice", "Valyuta və ya kod axtarın", "Валюта немесе кодты іздеу");
        Add(values, "StoreName", "Название магазина", "Do'kon nomi", "Store name", "Mağaza adı", "Geschäftsname", "Nom du magasin", "Nombre de la tienda", "Nome negozio", "Mağaza adı", "Дүкен атауы");
        Add(values, "AdminPin", "PIN администратора", "Administrator PIN-kodi", "Administrator PIN", "Yönetici PIN'i", "Administrator-PIN", "PIN administrateur", "PIN de administrador", "PIN amministratore", "Administrator PIN-i", "Әкімші PIN-коды");
        Add(values, "License", "Лицензия", "Litsenziya", "License", "Lisans", "Lizenz", "Licence", "Licencia", "Licenza", "Lisenziya", "Лицензия");
        Add(values, "MachineCode", "Код компьютера", "Kompyuter kodi", "Computer code", "Bilgisayar kodu", "Computercode", "Code ordinateur", "Código del equipo", "Codice computer", "Kompüter kodu", "Компьютер коды");
        Add(values, "CopyCode", "Копировать код", "Kodni nusxalash", "Copy code", "Kodu kopyala", "Code kopieren", "Copier le code", "Copiar código", "Copia codice", "Kodu kopyala", "Кодты көшіру");
        Add(values, "ActivationKey", "Ключ активации", "Faollashtirish kaliti", "Activation key", "Etkinleştirme anahtarı", "Aktivierungsschlüssel", "Clé d'activation", "Clave de activación", "Chiave di attivazione", "Aktivasiya açarı", "Белсендіру кілті");
        Add(values, "Activate", "Активировать", "Faollashtirish", "Activate", "Etkinleştir", "Aktivieren", "Activer", "Activar", "Attiva", "Aktiv et", "Белсендіру");
        Add(values, "Updates", "Обновления", "Yangilanishlar", "Updates", "Güncellemeler", "Updates", "Mises à jour", "Actualizaciones", "Aggiornamenti", "Yeniləmələr", "Жаңартулар");
        Add(values, "CheckUpdates", "Проверить", "Tekshirish", "Check updates", "Kontrol et", "Prüfen", "Vérifier", "Comprobar", "Controlla", "Yoxla", "Тексеру");
        Add(values, "LowStockThreshold", "Порог низкого остатка", "Kam qoldiq chegarasi", "Low stock threshold", "Düşük stok sınırı", "Mindestbestand", "Seuil de stock faible", "Umbral de stock bajo", "Soglia scorte basse", "Az qalıq həddi", "Аз қалдық шегі");
        Add(values, "MaxDiscount", "Максимальная скидка", "Maksimal chegirma", "Maximum discount", "Maksimum indirim", "Maximaler Rabatt", "Remise maximale", "Descuento máximo", "Sconto massimo", "Maksimum endirim", "Ең үлкен жеңілдік");
        Add(values, "AutoBackup", "Автоматические резервные копии", "Avtomatik zaxira nusxalari", "Automatic backup", "Otomatik yedekleme", "Automatische Sicherung", "Sauvegarde automatique", "Copia automática", "Backup automatico", "Avtomatik ehtiyat nüsxə", "Автоматты сақтық көшірме");
        Add(values, "ReceiptAfterSale", "Чек после продажи", "Sotuvdan keyin chek", "Receipt after sale", "Satış sonrası fiş", "Beleg nach Verkauf", "Reçu après vente", "Recibo tras la venta", "Ricevuta dopo la vendita", "Satışdan sonra qəbz", "Сатылымнан кейінгі чек");
        Add(values, "ChangeCalculatorSetting", "Калькулятор сдачи", "Qaytim kalkulyatori", "Change calculator", "Para üstü hesaplayıcı", "Rückgeldrechner", "Calculateur de monnaie", "Calculadora de cambio", "Calcolatore del resto", "Qalıq pul kalkulyatoru", "Қайтарым калькуляторы");
        Add(values, "ChangeCalculatorSettingHelp", "Внесённая сумма и автоматический расчёт сдачи при оплате наличными", "Naqd to'lovda kiritilgan summa va qaytimni avtomatik hisoblash", "Entered cash and automatic change calculation for cash payments", "Nakit ödemede alınan tutar ve otomatik para üstü hesabı", "Eingegebener Betrag und automatische Rückgeldberechnung bei Barzahlung", "Somme reçue et calcul automatique de la monnaie pour les paiements en espèces", "Importe recibido y cálculo automático del cambio en pagos en efectivo", "Importo ricevuto e calcolo automatico del resto per i pagamenti in contanti", "Nağd ödənişdə daxil edilən məbləğ və avtomatik qalıq hesablanması", "Қолма-қол төлемде енгізілген сома және қайтарымды автоматты есептеу");
        Add(values, "ScannerAutoFocus", "Автофокус сканера", "Skaner avtofokusi", "Scanner autofocus", "Tarayıcı otomatik odağı", "Scanner-Autofokus", "Mise au point du scanner", "Enfoque automático del escáner", "Autofocus scanner", "Skaner avtofokusu", "Сканер автофокусы");
        // This is the last write Populate makes. Any code that writes these keys into the same
        // dictionary after Populate returns will replace these values.
        Add(values, "Done", "ГОТОВО", "TAYYOR", "DONE", "Bitti", "Fertig", "Terminé", "Listo", "Fatto", "Hazır", "Дайын");
    }

    /// <summary>
    /// Writes through the dictionary indexer rather than Dictionary.Add, so a repeated key replaces
    /// the stored array instead of throwing ArgumentException. With params, each call gets a new
    /// array holding its arguments in order. That array is stored as is, with no check on its
    /// length or on null elements. A null key throws ArgumentNullException from the indexer.
    /// </summary>
    private static void Add(Dictionary<string, string[]> values, string key, params string[] translations)
        => values[key] = translations;
}
