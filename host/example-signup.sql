-- What the sign-up service (not rebuilt here) leaves in a new database for the first user: the user, the
-- company with its preferences row, the user's membership with every permission, and a paid subscription.
INSERT INTO "User" ("Id", "UserName", "Email", "Firstname", "Lastname", "IsActive")
VALUES (1, 'owner@example.com', 'owner@example.com', 'Malee', 'Suksan', 1);
INSERT INTO "Company" ("Id", "NameLocal", "NameForeign", "CompanyTaxId", "CompanyType", "VATRate", "IsVat", "IsActive")
VALUES (1, 'บริษัท ตัวอย่าง จำกัด', 'Example Co., Ltd.', '0105500000001', 1, 7, 1, 1);
INSERT INTO "CompanyPreferences" ("CompanyId") VALUES (1);
INSERT INTO "PackageList" ("Id", "PackageName", "Configuration") VALUES (1, 'FreeTrial', '{}');
-- PackageStatus 2 is PAID.
INSERT INTO "CompanyUser" ("CompanyId", "UserId", "Permission", "PackageId", "PackageStatus")
VALUES (1, 1, '11111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111', 1, 2);
INSERT INTO "CompanySubscription" ("CompanyId", "PaidBy", "PackageId", "PackageStatus", "ExpirationDate")
VALUES (1, 1, 1, 2, '2099-12-31 00:00:00');
