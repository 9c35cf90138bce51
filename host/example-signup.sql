-- What the sign-up service (not rebuilt here) leaves in a new database for the first user: the user and its login, the
-- company with its preferences row, the user's membership with every permission, and the free trial that a
-- new company starts on (30 days, not yet paid). The owner holds the Administrator role (seed.sql);
-- journal vouchers are numbered JV, year, month and a four-digit counter.
INSERT INTO "User" ("Id", "UserName", "Email", "Firstname", "Lastname", "IsActive")
VALUES (1, 'owner@example.com', 'owner@example.com', 'Malee', 'Suksan', 1);
-- The login the sign-up service registers for the user's mail (changing the email removes it).
INSERT INTO "UserLogin" ("UserId") VALUES (1);
-- A company signed up on this service keeps its own books (IsAdvance); only a company restored to the
-- old product is not advance (MigrateHelper.RestoreData). Products take their sales and cost accounts from it.
-- It is VAT registered, so its type is one of the VAT-registered types (10, 40, 50: MigrateCoreLogic.MigrateSettings).
INSERT INTO "Company" ("Id", "NameLocal", "NameForeign", "CompanyTaxId", "CompanyType", "VATRate", "IsVat", "IsActive", "IsAdvance")
VALUES (1, 'บริษัท ตัวอย่าง จำกัด', 'Example Co., Ltd.', '0105500000001', 10, 7, 1, 1, 1);
INSERT INTO "CompanyPreferences" ("CompanyId", "GeneralLedgerRunningNumberType", "JournalVoucherPrefix")
VALUES (1, 8 /* RunningNumberType.YearMonth */, 'JV');
INSERT INTO "PackageList" ("Id", "PackageName", "Configuration") VALUES (1, 'FreeTrial', '{}');
-- PackageStatus 4 is WAIT_CONFIRMED.
INSERT INTO "CompanyUser" ("CompanyId", "UserId", "RoleId", "Permission", "PackageId", "PackageStatus")
VALUES (1, 1, 4, '11111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111', 1, 4);
INSERT INTO "CompanySubscription" ("CompanyId", "PaidBy", "PackageId", "PackageStatus", "ExpirationDate", "Days")
VALUES (1, 1, 1, 4, datetime('now', 'localtime', '+30 days'), 30);
