-- Reference data that no job creates and some job reads. Run after schema.sql and views.sql.
-- A number followed by a /* Enum.Member */ marker is that enum member's value; schema-gen
-- rewrites these numbers when the enum changes.

-- The two cultures a user's local and foreign currency point to (UserLogic).
INSERT INTO "Culture" ("Id", "CultureCode") VALUES (1, 9 /* CultureType.ThTH */);
INSERT INTO "Culture" ("Id", "CultureCode") VALUES (2, 2 /* CultureType.EnUS */);

-- Banks are listed for country "th" (BankLogic); the KBank adapters use bank code KBANK. Name is
-- a key of the LblBank resources.
INSERT INTO "Bank" ("Id", "Name", "BankCode", "CountryCode", "Url", "OrderNumber", "IsCustomBank", "IsDelete")
VALUES (1, 'KBANK', 'KBANK', 'th', NULL, 1, 0, 0);
