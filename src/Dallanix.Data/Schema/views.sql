-- Views of Dallanix.Data.InvoicingEntities (SQLite). Run after schema.sql.
-- A number followed by a /* DocumentTypes.X */ marker is that enum member's value; schema-gen
-- rewrites these numbers when the enum changes.

-- A contact as seen by each company it is linked to through CompanyContacts.
CREATE VIEW "ContactView" AS
SELECT
    c."Id",
    cc."CompanyId",
    c."ContactType",
    c."ContactGroup",
    c."ContactCode",
    c."NameLocal",
    c."NameForeign",
    c."AddressLocal",
    c."AddressLocalLine2",
    c."AddressLocalLine3",
    NULL AS "AddressForeign",
    NULL AS "AddressForeignLine2",
    NULL AS "AddressForeignLine3",
    c."ZipCode",
    c."ShippingAddress",
    c."CompanyTaxId",
    c."Branch",
    c."BranchCode",
    c."ContactPerson",
    c."Email",
    c."Phone1",
    c."Phone2",
    c."Fax",
    c."Websites",
    c."InternalNotes",
    c."Remarks",
    c."DefaultCreditDays",
    c."GalleryId",
    c."IsActive",
    c."IsDelete"
FROM "Contact" c
INNER JOIN "CompanyContacts" cc ON cc."ContactId" = c."Id";

-- A product as seen by each company it is linked to through CompanyProduct; deleted products
-- are left out (the view has no IsDelete column).
CREATE VIEW "ProductListView" AS
SELECT
    p."Id",
    cp."CompanyId",
    p."Type",
    p."ProductCode",
    p."Name",
    p."BarCode",
    p."Image",
    p."Description",
    p."UnitPrice",
    p."UnitPriceWithVat",
    p."IsVat",
    p."VatRate",
    p."SellChartOfAccountId",
    p."BuyDescription",
    p."BuyPrice",
    p."BuyPriceWithVat",
    p."IsBuyVat",
    p."BuyVatRate",
    p."BuyChartOfAccountId",
    p."CategoryId",
    p."MainUnitId",
    p."MainUnitAmount",
    p."SubUnitId",
    p."SubUnitAmount",
    p."ProductNonInventoryType",
    p."BroughtForwardOn",
    p."AllowOverSold"
FROM "ProductList" p
INNER JOIN "CompanyProduct" cp ON cp."ProductId" = p."Id"
WHERE p."IsDelete" = 0;

-- Purchase-side tax documents (input VAT): purchases and expenses. Status is the document's
-- supplier invoice status (None until one is matched), which the supplier invoice list and the
-- batch tax filing read. A purchase counts as filed once it belongs to a tax filing, and its tax
-- date is the date of its latest supplier tax invoice.
CREATE VIEW "PurchaseTaxDocumentView" AS
SELECT
    p."Id",
    p."CompanyId",
    99 /* DocumentTypes.Purchase */ AS "DocumentTypes",
    p."DocumentSerial",
    COALESCE(p."SupplierInvoiceStatus", 0 /* SupplierInvoiceStatus.None */) AS "Status",
    p."Name",
    c."NameLocal",
    c."Branch",
    c."BranchCode",
    c."CompanyTaxId" AS "CompanyTaxid",
    p."PublishedOn",
    (SELECT MAX(s."DocumentDate") FROM "SupplierInvoice" s
        WHERE s."CompanyId" = p."CompanyId" AND s."ReferenceDocumentId" = p."Id"
        AND s."ReferenceDocumentType" = 99 /* DocumentTypes.Purchase */ AND s."IsDelete" = 0) AS "TaxFlagDate",
    CASE WHEN p."BatchTaxFilingId" IS NULL THEN 0 ELSE 1 END AS "FilingVat",
    p."BatchTaxFilingId",
    p."IsInlineVat",
    p."InlineVatValue",
    p."VATValue",
    p."VatableAmount",
    p."IsDelete"
FROM "Purchase" p
LEFT JOIN "Contact" c ON c."Id" = p."ContactId"
UNION ALL
SELECT
    e."Id",
    e."CompanyId",
    56 /* DocumentTypes.Expense */ AS "DocumentTypes",
    e."DocumentSerial",
    COALESCE(e."SupplierInvoiceStatus", 0 /* SupplierInvoiceStatus.None */) AS "Status",
    e."Name",
    COALESCE(e."VendorName", c."NameLocal") AS "NameLocal",
    COALESCE(e."Branch", c."Branch") AS "Branch",
    c."BranchCode",
    COALESCE(e."CompanyTaxId", c."CompanyTaxId") AS "CompanyTaxid",
    e."PublishedOn",
    e."TaxFlagDate",
    e."FilingVat",
    e."BatchTaxFilingId",
    e."IsInlineVat",
    e."InlineVatValue",
    e."VATValue",
    e."VatableAmount",
    e."IsDelete"
FROM "ExpenseList" e
LEFT JOIN "Contact" c ON c."Id" = e."ContactId";

-- Sales-side tax documents (output VAT) that can belong to a tax filing.
CREATE VIEW "SaleCashReportView" AS
SELECT "Id", "CompanyId", 76 /* DocumentTypes.Invoice */ AS "DocumentTypes", "DocumentSerial", "BatchTaxFilingId", "IsDelete" FROM "Invoice"
UNION ALL
SELECT "Id", "CompanyId", 19 /* DocumentTypes.CashInvoice */ AS "DocumentTypes", "DocumentSerial", "BatchTaxFilingId", "IsDelete" FROM "CashInvoice"
UNION ALL
SELECT "Id", "CompanyId", 25 /* DocumentTypes.CreditNote */ AS "DocumentTypes", "DocumentSerial", "BatchTaxFilingId", "IsDelete" FROM "CreditNote"
UNION ALL
SELECT "Id", "CompanyId", 34 /* DocumentTypes.DebitNote */ AS "DocumentTypes", "DocumentSerial", "BatchTaxFilingId", "IsDelete" FROM "DebitNote";
