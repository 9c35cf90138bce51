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

-- The chart of accounts that GenerateChartOfAccount copies into a company, and the system codes
-- (SystemChartOfAccount.SystemCode) that GenerateSystemChartOfAccount links to its accounts (see
-- SQLiteCommandInterceptor). Left/Right number the tree as a nested set; a row's parent is the row
-- with the nearest enclosing Left/Right. CreditCode names the account that becomes the system
-- row's ChartOfAccountIdCredit.
-- Posting accounts sit three levels down or deeper (category, group, account): the balance sheet and
-- profit and loss workbooks write figures from the third level on.
CREATE TABLE "ChartOfAccountTemplate" (
    "Code" TEXT NOT NULL PRIMARY KEY,
    "NameLocal" TEXT,
    "NameForeign" TEXT,
    "Category" INTEGER NOT NULL,
    "Left" INTEGER NOT NULL,
    "Right" INTEGER NOT NULL,
    "IsFolder" BIT NOT NULL,
    "IsBank" BIT NOT NULL,
    "IsReceivable" BIT NOT NULL,
    "SystemCode" INTEGER UNIQUE,
    "CreditCode" TEXT
);

INSERT INTO "ChartOfAccountTemplate" ("Code", "NameLocal", "NameForeign", "Category", "Left", "Right", "IsFolder", "IsBank", "IsReceivable", "SystemCode", "CreditCode") VALUES
('10000', 'สินทรัพย์', 'Assets', 1 /* ChartOfAccountCategory.Asset */, 1, 72, 1, 0, 0, NULL, NULL),
    ('10100', 'สินทรัพย์หมุนเวียน', 'Current assets', 1 /* ChartOfAccountCategory.Asset */, 2, 41, 1, 0, 0, NULL, NULL),
        ('11000', 'เงินสดและช่องทางการเงิน', 'Cash and banking channels', 1 /* ChartOfAccountCategory.Asset */, 3, 26, 1, 1, 0, NULL, NULL),
            ('11100', 'เงินสด', 'Cash', 1 /* ChartOfAccountCategory.Asset */, 4, 5, 0, 1, 0, 100 /* ChartOfAccountId.Cash */, NULL),
            ('11110', 'เงินสดในมือ', 'Cash on hand', 1 /* ChartOfAccountCategory.Asset */, 6, 7, 0, 1, 0, 130 /* ChartOfAccountEnum.CashOnHand */, NULL),
            ('11200', 'เงินสดย่อย', 'Petty cash', 1 /* ChartOfAccountCategory.Asset */, 8, 9, 1, 1, 0, 156 /* ChartOfAccountId.PettyCash */, NULL),
            ('11300', 'เงินฝากกระแสรายวัน', 'Current accounts', 1 /* ChartOfAccountCategory.Asset */, 10, 11, 1, 1, 0, 111 /* ConfigSystemCoa.BankAccountCurrent */, NULL),
            ('11310', 'เงินฝากออมทรัพย์', 'Savings accounts', 1 /* ChartOfAccountCategory.Asset */, 12, 13, 1, 1, 0, 112 /* ConfigSystemCoa.BankAccountSaving */, NULL),
            ('11320', 'เงินฝากประจำ', 'Fixed deposit accounts', 1 /* ChartOfAccountCategory.Asset */, 14, 15, 1, 1, 0, 144 /* ConfigSystemCoa.BankAccountFixed */, NULL),
            ('11400', 'เช็ครับ', 'Cheques received', 1 /* ChartOfAccountCategory.Asset */, 16, 17, 0, 1, 0, 109 /* ChartOfAccountEnum.Check */, NULL),
            ('11410', 'เช็ครับรอเรียกเก็บ', 'Cheques received awaiting clearing', 1 /* ChartOfAccountCategory.Asset */, 18, 19, 0, 1, 0, 110 /* ChartOfAccountEnum.SuspenseCheck */, NULL),
            ('11500', 'ลูกหนี้บัตรเครดิต', 'Credit card receivables', 1 /* ChartOfAccountCategory.Asset */, 20, 21, 0, 1, 0, 113 /* AccountTypeMapping.AccountReceivableCrediteCard */, NULL),
            ('11600', 'ช่องทางการเงินอื่น', 'Other channels', 1 /* ChartOfAccountCategory.Asset */, 22, 23, 1, 1, 0, 159 /* ChartOfAccountId.OtherChannels */, NULL),
            ('11700', 'ช่องทางการเงินอื่น (รับ)', 'Other channels (receive)', 1 /* ChartOfAccountCategory.Asset */, 24, 25, 1, 1, 0, 160 /* ChartOfAccountId.OtherMediaLinks */, NULL),
        ('11800', 'ลูกหนี้การค้า', 'Accounts receivable', 1 /* ChartOfAccountCategory.Asset */, 27, 28, 0, 0, 1, 101 /* ChartOfAccountId.RevenueReceipt */, NULL),
        ('11810', 'ลูกหนี้ไม่ระบุ', 'Unidentified debtors', 1 /* ChartOfAccountCategory.Asset */, 29, 30, 0, 0, 1, 149 /* ChartOfAccountEnum.DebtorsUnknown */, NULL),
        ('11900', 'ภาษีเงินได้ถูกหัก ณ ที่จ่าย', 'Withholding tax deducted at source', 1 /* ChartOfAccountCategory.Asset */, 31, 32, 0, 0, 0, 106 /* AccountTypeMapping.WithHeldTax */, NULL),
        ('11910', 'ภาษีซื้อ', 'Input VAT', 1 /* ChartOfAccountCategory.Asset */, 33, 34, 0, 0, 0, 118 /* ChartOfAccountId.InputVat */, NULL),
        ('11920', 'ภาษีซื้อยังไม่ถึงกำหนด', 'Input VAT awaiting', 1 /* ChartOfAccountCategory.Asset */, 35, 36, 0, 0, 0, 119, NULL),
        ('11930', 'ภาษีมูลค่าเพิ่มยกมา', 'VAT brought forward', 1 /* ChartOfAccountCategory.Asset */, 37, 38, 0, 0, 0, 152, NULL),
        ('11950', 'สินค้าคงเหลือ', 'Inventory', 1 /* ChartOfAccountCategory.Asset */, 39, 40, 0, 0, 0, 146, NULL),
    ('10200', 'สินทรัพย์ไม่หมุนเวียน', 'Non-current assets', 1 /* ChartOfAccountCategory.Asset */, 42, 71, 1, 0, 0, NULL, NULL),
        ('12000', 'ที่ดิน อาคารและอุปกรณ์', 'Property, plant and equipment', 1 /* ChartOfAccountCategory.Asset */, 43, 56, 1, 0, 0, NULL, NULL),
            ('12611', 'อุปกรณ์สำนักงาน', 'Office equipment', 1 /* ChartOfAccountCategory.Asset */, 44, 45, 0, 0, 0, 1012 /* ChartOfAccountId.OfficeEquipmentOtherThanIndividual */, '21100'),
            ('12612', 'ระบบคอมพิวเตอร์และซอฟต์แวร์', 'Computer systems and software', 1 /* ChartOfAccountCategory.Asset */, 46, 47, 0, 0, 0, 1013 /* ChartOfAccountId.BuildingComputerSystem */, '21100'),
            ('12613', 'เครื่องคอมพิวเตอร์', 'Computers', 1 /* ChartOfAccountCategory.Asset */, 48, 49, 0, 0, 0, 1043 /* ChartOfAccountId.HoldingComputer */, '21100'),
            ('12614', 'เครื่องคอมพิวเตอร์และเครื่องจักรตามสัญญาเช่า', 'Leased computers and machinery', 1 /* ChartOfAccountCategory.Asset */, 50, 51, 0, 0, 0, 1044 /* ChartOfAccountId.AssetLeasedComputerMachine */, '21100'),
            ('12615', 'เครื่องจักรและโรงงาน', 'Plant and machinery', 1 /* ChartOfAccountCategory.Asset */, 52, 53, 0, 0, 0, 1045 /* ChartOfAccountId.PurchasePlantNotInSystem */, '21100'),
            ('12710', 'อุปกรณ์อื่น', 'Other equipment', 1 /* ChartOfAccountCategory.Asset */, 54, 55, 0, 0, 0, 1046 /* ChartOfAccountId.PurchaseOtherEquipment */, '21100'),
        ('18000', 'ค่าเสื่อมราคาสะสม', 'Accumulated depreciation', 1 /* ChartOfAccountCategory.Asset */, 57, 70, 1, 0, 0, NULL, NULL),
            ('18611', 'ค่าเสื่อมราคาสะสม - อุปกรณ์สำนักงาน', 'Accumulated depreciation - office equipment', 1 /* ChartOfAccountCategory.Asset */, 58, 59, 0, 0, 0, NULL, NULL),
            ('18612', 'ค่าเสื่อมราคาสะสม - ระบบคอมพิวเตอร์และซอฟต์แวร์', 'Accumulated depreciation - computer systems and software', 1 /* ChartOfAccountCategory.Asset */, 60, 61, 0, 0, 0, NULL, NULL),
            ('18613', 'ค่าเสื่อมราคาสะสม - เครื่องคอมพิวเตอร์', 'Accumulated depreciation - computers', 1 /* ChartOfAccountCategory.Asset */, 62, 63, 0, 0, 0, NULL, NULL),
            ('18614', 'ค่าเสื่อมราคาสะสม - เครื่องคอมพิวเตอร์และเครื่องจักรตามสัญญาเช่า', 'Accumulated depreciation - leased computers and machinery', 1 /* ChartOfAccountCategory.Asset */, 64, 65, 0, 0, 0, NULL, NULL),
            ('18615', 'ค่าเสื่อมราคาสะสม - เครื่องจักรและโรงงาน', 'Accumulated depreciation - plant and machinery', 1 /* ChartOfAccountCategory.Asset */, 66, 67, 0, 0, 0, NULL, NULL),
            ('18710', 'ค่าเสื่อมราคาสะสม - อุปกรณ์อื่น', 'Accumulated depreciation - other equipment', 1 /* ChartOfAccountCategory.Asset */, 68, 69, 0, 0, 0, NULL, NULL),
('20000', 'หนี้สิน', 'Liabilities', 2 /* ChartOfAccountCategory.Liability */, 73, 102, 1, 0, 0, NULL, NULL),
    ('20100', 'หนี้สินหมุนเวียน', 'Current liabilities', 2 /* ChartOfAccountCategory.Liability */, 74, 101, 1, 0, 0, NULL, NULL),
        ('21100', 'เจ้าหนี้การค้าและเจ้าหนี้อื่น', 'Trade and other payables', 2 /* ChartOfAccountCategory.Liability */, 75, 76, 0, 0, 0, 131 /* ChartOfAccountId.AccountPayable */, NULL),
        ('21200', 'ภาษีขาย', 'Output VAT', 2 /* ChartOfAccountCategory.Liability */, 77, 78, 0, 0, 0, 104 /* AccountTypeMapping.TAXRATE */, NULL),
        ('21210', 'ภาษีขายยังไม่ถึงกำหนด', 'Output VAT awaiting', 2 /* ChartOfAccountCategory.Liability */, 79, 80, 0, 0, 0, 105 /* AccountTypeMapping.VAT */, NULL),
        ('21300', 'ภาษีมูลค่าเพิ่มค้างจ่าย', 'VAT payable', 2 /* ChartOfAccountCategory.Liability */, 81, 82, 0, 0, 0, 153, NULL),
        ('21400', 'ภาษีหัก ณ ที่จ่ายค้างจ่าย - นิติบุคคล', 'Withholding tax payable - juristic', 2 /* ChartOfAccountCategory.Liability */, 83, 84, 0, 0, 0, 121 /* ChartOfAccountId.WithHoldingTaxCorporation */, NULL),
        ('21410', 'ภาษีหัก ณ ที่จ่ายค้างจ่าย - บุคคลธรรมดา', 'Withholding tax payable - personal', 2 /* ChartOfAccountCategory.Liability */, 85, 86, 0, 0, 0, 122 /* ChartOfAccountId.WithholdingTaxIndividual */, NULL),
        ('21420', 'ภาษีหัก ณ ที่จ่ายค้างจ่าย - ค่าเช่า บุคคลธรรมดา', 'Withholding tax payable - personal rental', 2 /* ChartOfAccountCategory.Liability */, 87, 88, 0, 0, 0, 123 /* ChartOfAccountId.WithholdingTaxRental */, NULL),
        ('21430', 'ภาษีหัก ณ ที่จ่ายค้างจ่าย - บุคคลธรรมดา ไม่เข้าเกณฑ์หัก', 'Withholding tax payable - personal, other income', 2 /* ChartOfAccountCategory.Liability */, 89, 90, 0, 0, 0, 120 /* ChartOfAccountId.WithholdingTaxNoWithholding */, NULL),
        ('21500', 'เงินมัดจำรับ', 'Deposits received', 2 /* ChartOfAccountCategory.Liability */, 91, 92, 0, 0, 0, 154 /* AccountTypeMapping.DEPOSIT */, NULL),
        ('21600', 'บัตรเครดิต', 'Credit cards', 2 /* ChartOfAccountCategory.Liability */, 93, 96, 1, 1, 0, 157 /* ChartOfAccountId.CreditCard */, NULL),
            ('21610', 'บัตรเครดิตทั่วไป', 'General credit card', 2 /* ChartOfAccountCategory.Liability */, 94, 95, 0, 1, 0, 124, NULL),
        ('21700', 'เช็คจ่าย', 'Cheques paid', 2 /* ChartOfAccountCategory.Liability */, 97, 100, 1, 1, 0, 158 /* ChartOfAccountId.Cheque */, NULL),
            ('21710', 'เช็คจ่ายทั่วไป', 'General cheques paid', 2 /* ChartOfAccountCategory.Liability */, 98, 99, 0, 1, 0, 125, NULL),
('30000', 'ส่วนของเจ้าของ', 'Equity', 3 /* ChartOfAccountCategory.Equity */, 103, 116, 1, 0, 0, NULL, NULL),
    ('30100', 'ทุน', 'Capital', 3 /* ChartOfAccountCategory.Equity */, 104, 111, 1, 0, 0, NULL, NULL),
        ('31000', 'ส่วนของเจ้าของ 128', 'Equity 128', 3 /* ChartOfAccountCategory.Equity */, 105, 106, 0, 0, 0, 128, NULL),
        ('31100', 'ส่วนของเจ้าของ 143', 'Equity 143', 3 /* ChartOfAccountCategory.Equity */, 107, 108, 0, 0, 0, 143, NULL),
        ('31200', 'ส่วนของเจ้าของ 148', 'Equity 148', 3 /* ChartOfAccountCategory.Equity */, 109, 110, 0, 0, 0, 148, NULL),
    ('32000', 'กำไรขาดทุน', 'Profit and loss', 3 /* ChartOfAccountCategory.Equity */, 112, 115, 1, 0, 0, 200, NULL),
        ('32100', 'กำไรขาดทุนสะสมสรุป', 'Retained earnings summary', 3 /* ChartOfAccountCategory.Equity */, 113, 114, 0, 0, 0, 142, NULL),
('40000', 'รายได้', 'Revenue', 4 /* ChartOfAccountCategory.Revenue */, 117, 138, 1, 0, 0, NULL, NULL),
    ('40100', 'รายได้จากการดำเนินงาน', 'Operating revenue', 4 /* ChartOfAccountCategory.Revenue */, 118, 129, 1, 0, 0, NULL, NULL),
        ('41000', 'รายได้จากการขายสินค้า', 'Product sales', 4 /* ChartOfAccountCategory.Revenue */, 119, 122, 1, 0, 0, 2100, NULL),
            ('41100', 'รายได้จากการขาย', 'Sales revenue', 4 /* ChartOfAccountCategory.Revenue */, 120, 121, 0, 0, 0, 102 /* SystemCode.SalesRevenue */, NULL),
        ('42000', 'รายได้จากการให้บริการ', 'Service revenue', 4 /* ChartOfAccountCategory.Revenue */, 123, 126, 1, 0, 0, 2101, NULL),
            ('42100', 'รายได้ค่าบริการ', 'Services revenue', 4 /* ChartOfAccountCategory.Revenue */, 124, 125, 0, 0, 0, 103 /* SystemCode.SalesServicesRevenue */, NULL),
        ('44000', 'รับคืนสินค้าและส่วนลด', 'Sales returns and allowances', 4 /* ChartOfAccountCategory.Revenue */, 127, 128, 0, 0, 0, 145, NULL),
    ('40200', 'รายได้อื่นนอกการดำเนินงาน', 'Non-operating income', 4 /* ChartOfAccountCategory.Revenue */, 130, 137, 1, 0, 0, NULL, NULL),
        ('43000', 'รายได้อื่น', 'Other revenue', 4 /* ChartOfAccountCategory.Revenue */, 131, 132, 0, 0, 0, 116, NULL),
        ('43100', 'กำไร (ขาดทุน) จากอัตราแลกเปลี่ยน', 'Exchange rate gain (loss)', 4 /* ChartOfAccountCategory.Revenue */, 133, 134, 0, 0, 0, 115 /* ChartOfAccountGLSystems.ExchangeRateIncome */, NULL),
        ('43200', 'กำไร (ขาดทุน) จากการจำหน่ายสินทรัพย์', 'Gain (loss) on disposal of assets', 4 /* ChartOfAccountCategory.Revenue */, 135, 136, 0, 0, 0, 147, NULL),
('50000', 'ค่าใช้จ่าย', 'Expenses', 5 /* ChartOfAccountCategory.Expense */, 139, 232, 1, 0, 0, NULL, NULL),
    ('51000', 'ต้นทุนขาย', 'Cost of sales', 5 /* ChartOfAccountCategory.Expense */, 140, 149, 1, 0, 0, 2102, NULL),
        ('51100', 'สินค้า วัตถุดิบ และบรรจุภัณฑ์', 'Goods, materials and packaging', 5 /* ChartOfAccountCategory.Expense */, 141, 142, 0, 0, 0, 1007, '21100'),
        ('51200', 'ต้นทุนขาย', 'Cost of goods sold', 5 /* ChartOfAccountCategory.Expense */, 143, 144, 0, 0, 0, 1008 /* SystemCode.CostOfSalesCogs */, '21100'),
        ('51300', 'ซื้อสินค้า', 'Purchases of goods', 5 /* ChartOfAccountCategory.Expense */, 145, 146, 0, 0, 0, 1009, '21100'),
        ('51400', 'วัสดุสิ้นเปลืองและบรรจุภัณฑ์', 'Supplies and packaging', 5 /* ChartOfAccountCategory.Expense */, 147, 148, 0, 0, 0, 1010, '21100'),
    ('53000', 'ค่าใช้จ่ายในการดำเนินงาน', 'Operating expenses', 5 /* ChartOfAccountCategory.Expense */, 150, 217, 1, 0, 0, NULL, NULL),
        ('53100', 'ค่าใช้จ่ายในสำนักงาน', 'Office expenses', 5 /* ChartOfAccountCategory.Expense */, 151, 152, 0, 0, 0, 1011, '21100'),
        ('53110', 'ค่าโทรศัพท์ แฟกซ์ และโทรศัพท์มือถือ', 'Telephone, fax and mobile', 5 /* ChartOfAccountCategory.Expense */, 153, 154, 0, 0, 0, 1014 /* ChartOfAccountId.TelephoneFaxMobile */, '21100'),
        ('53120', 'ค่าอินเทอร์เน็ต', 'Internet', 5 /* ChartOfAccountCategory.Expense */, 155, 156, 0, 0, 0, 1015 /* ChartOfAccountId.Internet */, '21100'),
        ('53130', 'ค่าไฟฟ้า', 'Electricity', 5 /* ChartOfAccountCategory.Expense */, 157, 158, 0, 0, 0, 1016 /* ChartOfAccountId.Electricity */, '21100'),
        ('53140', 'ค่าน้ำประปา', 'Water', 5 /* ChartOfAccountCategory.Expense */, 159, 160, 0, 0, 0, 1017 /* ChartOfAccountId.Water */, '21100'),
        ('53150', 'ค่าเช่า', 'Rental', 5 /* ChartOfAccountCategory.Expense */, 161, 162, 0, 0, 0, 1018 /* ChartOfAccountId.Rental */, '21100'),
        ('53160', 'ค่าเบี้ยประกันภัย', 'Insurance', 5 /* ChartOfAccountCategory.Expense */, 163, 164, 0, 0, 0, 1019 /* ChartOfAccountId.Insurance */, '21100'),
        ('53170', 'ค่าขนส่งและค่าโดยสาร', 'Transportation', 5 /* ChartOfAccountCategory.Expense */, 165, 166, 0, 0, 0, 1040 /* ChartOfAccountId.TransportationFare */, '21100'),
        ('53180', 'อุปกรณ์คอมพิวเตอร์และ GPS', 'Computer and GPS equipment', 5 /* ChartOfAccountCategory.Expense */, 167, 168, 0, 0, 0, 1041 /* ChartOfAccountId.ComputerGPSEquipments */, '21100'),
        ('53200', 'ผู้รับเหมาบริการชั่วคราว', 'Temporary service contractors', 5 /* ChartOfAccountCategory.Expense */, 169, 170, 0, 0, 0, 1020, '21100'),
        ('53210', 'ค่าบริการวิชาชีพ', 'Professional service fees', 5 /* ChartOfAccountCategory.Expense */, 171, 172, 0, 0, 0, 1021 /* ChartOfAccountId.ProfessionalServicesFee */, '21100'),
        ('53220', 'ค่าที่ปรึกษา', 'Consultant fees', 5 /* ChartOfAccountCategory.Expense */, 173, 174, 0, 0, 0, 1022 /* ChartOfAccountId.ConsultantFee */, '21100'),
        ('53300', 'เงินเดือน ค่าจ้าง ค่าแรง และผลประโยชน์พนักงาน', 'Salaries, wages and employee benefits', 5 /* ChartOfAccountCategory.Expense */, 175, 176, 0, 0, 0, 1023, '21100'),
        ('53310', 'ค่าเบี้ยเลี้ยงและเบี้ยประชุม', 'Allowances', 5 /* ChartOfAccountCategory.Expense */, 177, 178, 0, 0, 0, 1024 /* ChartOfAccountId.AllowancePayment */, '21100'),
        ('53320', 'ผลประโยชน์พนักงานอื่น 1', 'Other employee benefits 1', 5 /* ChartOfAccountCategory.Expense */, 179, 180, 0, 0, 0, 1025, '21100'),
        ('53330', 'ผลประโยชน์พนักงานอื่น 2', 'Other employee benefits 2', 5 /* ChartOfAccountCategory.Expense */, 181, 182, 0, 0, 0, 1026, '21100'),
        ('53340', 'ผลประโยชน์พนักงานอื่น 3', 'Other employee benefits 3', 5 /* ChartOfAccountCategory.Expense */, 183, 184, 0, 0, 0, 1027, '21100'),
        ('53350', 'ผลประโยชน์พนักงานอื่น 4', 'Other employee benefits 4', 5 /* ChartOfAccountCategory.Expense */, 185, 186, 0, 0, 0, 1039, '21100'),
        ('53360', 'ผลประโยชน์พนักงานอื่น 5', 'Other employee benefits 5', 5 /* ChartOfAccountCategory.Expense */, 187, 188, 0, 0, 0, 1042, '21100'),
        ('53370', 'ภาษีสรรพสามิต - ยาสูบ', 'Excise tax - tobacco', 5 /* ChartOfAccountCategory.Expense */, 189, 190, 0, 0, 0, 1028 /* ChartOfAccountId.ExcisePaymentTobacco */, '21100'),
        ('53380', 'ภาษีสรรพสามิต - เครื่องดื่มแอลกอฮอล์', 'Excise tax - alcoholic beverages', 5 /* ChartOfAccountCategory.Expense */, 191, 192, 0, 0, 0, 1029 /* ChartOfAccountId.ExcisePaymentAlcohol */, '21100'),
        ('53390', 'ภาษีสรรพสามิต - เครื่องดื่มไม่มีแอลกอฮอล์', 'Excise tax - non-alcoholic beverages', 5 /* ChartOfAccountCategory.Expense */, 193, 194, 0, 0, 0, 1030 /* ChartOfAccountId.ExcisePaymentNonAlcohol */, '21100'),
        ('53400', 'ค่าใช้จ่ายอื่น', 'Other expenses', 5 /* ChartOfAccountCategory.Expense */, 195, 196, 0, 0, 0, 1033, '21100'),
        ('53410', 'ค่าสิทธิ', 'Royalties', 5 /* ChartOfAccountCategory.Expense */, 197, 198, 0, 0, 0, 1034 /* ChartOfAccountId.Royalty */, '21100'),
        ('53420', 'ค่าซื้อสินค้าที่ประกาศกำหนด', 'Payments for listed products', 5 /* ChartOfAccountCategory.Expense */, 199, 200, 0, 0, 0, 1035 /* ChartOfAccountId.PaymentForListedProducts */, '21100'),
        ('53430', 'ค่าภาพยนตร์และสื่อที่ประกาศกำหนด', 'Payments for listed pictures', 5 /* ChartOfAccountCategory.Expense */, 201, 202, 0, 0, 0, 1036 /* ChartOfAccountId.PaymentListedPictures */, '21100'),
        ('53440', 'ค่าใช้จ่ายอื่น 1037', 'Other expenses 1037', 5 /* ChartOfAccountCategory.Expense */, 203, 204, 0, 0, 0, 1037, '21100'),
        ('53450', 'ค่าใช้จ่ายเบ็ดเตล็ด', 'Miscellaneous expenses', 5 /* ChartOfAccountCategory.Expense */, 205, 206, 0, 0, 0, 1038, '21100'),
        ('53500', 'ค่าธรรมเนียม', 'Fees', 5 /* ChartOfAccountCategory.Expense */, 207, 208, 0, 0, 0, 114 /* ChartOfAccountGLSystems.HandlingFee */, NULL),
        ('53600', 'ค่าใช้จ่ายที่หักภาษี ณ ที่จ่าย', 'Expenses subject to withholding tax', 5 /* ChartOfAccountCategory.Expense */, 209, 210, 0, 0, 0, 117, NULL),
        ('53700', 'ส่วนลดจ่าย', 'Discounts given', 5 /* ChartOfAccountCategory.Expense */, 211, 212, 0, 0, 0, 107 /* ChartOfAccountGLSystems.DiscountOut */, NULL),
        ('53800', 'ดอกเบี้ยจ่าย', 'Interest expense', 5 /* ChartOfAccountCategory.Expense */, 213, 214, 0, 0, 0, 108 /* ChartOfAccountGLSystems.InterestExpense */, NULL),
        ('53900', 'ผลต่างจากการปัดเศษ', 'Rounding differences', 5 /* ChartOfAccountCategory.Expense */, 215, 216, 0, 0, 0, 127 /* ChartOfAccountId.AdjustRounding */, NULL),
    ('58000', 'ค่าเสื่อมราคา', 'Depreciation', 5 /* ChartOfAccountCategory.Expense */, 218, 231, 1, 0, 0, NULL, NULL),
        ('58611', 'ค่าเสื่อมราคา - อุปกรณ์สำนักงาน', 'Depreciation - office equipment', 5 /* ChartOfAccountCategory.Expense */, 219, 220, 0, 0, 0, 4012 /* ChartOfAccountId.DepOfficeEquipmentOtherThanIndividual */, '18611'),
        ('58612', 'ค่าเสื่อมราคา - ระบบคอมพิวเตอร์และซอฟต์แวร์', 'Depreciation - computer systems and software', 5 /* ChartOfAccountCategory.Expense */, 221, 222, 0, 0, 0, 4013 /* ChartOfAccountId.DepBuildingComputerSystem */, '18612'),
        ('58613', 'ค่าเสื่อมราคา - เครื่องคอมพิวเตอร์', 'Depreciation - computers', 5 /* ChartOfAccountCategory.Expense */, 223, 224, 0, 0, 0, 4043 /* ChartOfAccountId.DepHoldingComputer */, '18613'),
        ('58614', 'ค่าเสื่อมราคา - เครื่องคอมพิวเตอร์และเครื่องจักรตามสัญญาเช่า', 'Depreciation - leased computers and machinery', 5 /* ChartOfAccountCategory.Expense */, 225, 226, 0, 0, 0, 4044 /* ChartOfAccountId.DepAssetLeasedComputerMachine */, '18614'),
        ('58615', 'ค่าเสื่อมราคา - เครื่องจักรและโรงงาน', 'Depreciation - plant and machinery', 5 /* ChartOfAccountCategory.Expense */, 227, 228, 0, 0, 0, 4045 /* ChartOfAccountId.DepPurchasePlantNotInSystem */, '18615'),
        ('58710', 'ค่าเสื่อมราคา - อุปกรณ์อื่น', 'Depreciation - other equipment', 5 /* ChartOfAccountCategory.Expense */, 229, 230, 0, 0, 0, 4046 /* ChartOfAccountId.DepPurchaseOtherEquipment */, '18710');


-- Shared system expense categories (IsShare and IsGLSystem): ExpenseCategoryService and
-- ExpenseCategoryLogic list them for every company and join them by SystemCode to the company's
-- system chart of accounts above (FindSharedCategories groups them under 1007, 1046, 1011, 1020,
-- 1023 and 1033).
INSERT INTO "ExpenseCategory" ("Name", "NameForeign", "SystemCode", "ChartOfAccountId", "DepreciationChartOfAccountId", "AccumulatedDepreciationChartOfAccountId", "TaxLife", "DepreciableAsset", "IsShare", "IsGLSystem", "IsDelete") VALUES
('GoodsMaterialsPackaging', 'Goods, materials and packaging', 1007, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('NoGroup', 'No group', NULL, NULL, NULL, NULL, NULL, NULL, 1, 0, 0),
('ต้นทุนขาย', 'Cost of goods sold', 1008, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ซื้อสินค้า', 'Purchases of goods', 1009, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('วัสดุสิ้นเปลืองและบรรจุภัณฑ์', 'Supplies and packaging', 1010, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ค่าใช้จ่ายในสำนักงาน', 'Office expenses', 1011, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('อุปกรณ์สำนักงาน', 'Office equipment', 1012, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ระบบคอมพิวเตอร์และซอฟต์แวร์', 'Computer systems and software', 1013, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ค่าโทรศัพท์ แฟกซ์ และโทรศัพท์มือถือ', 'Telephone, fax and mobile', 1014, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ค่าอินเทอร์เน็ต', 'Internet', 1015, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ค่าไฟฟ้า', 'Electricity', 1016, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ค่าน้ำประปา', 'Water', 1017, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ค่าเช่า', 'Rental', 1018, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ค่าเบี้ยประกันภัย', 'Insurance', 1019, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ผู้รับเหมาบริการชั่วคราว', 'Temporary service contractors', 1020, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ค่าบริการวิชาชีพ', 'Professional service fees', 1021, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ค่าที่ปรึกษา', 'Consultant fees', 1022, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('เงินเดือน ค่าจ้าง ค่าแรง และผลประโยชน์พนักงาน', 'Salaries, wages and employee benefits', 1023, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ค่าเบี้ยเลี้ยงและเบี้ยประชุม', 'Allowances', 1024, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ผลประโยชน์พนักงานอื่น 1', 'Other employee benefits 1', 1025, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ผลประโยชน์พนักงานอื่น 2', 'Other employee benefits 2', 1026, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ผลประโยชน์พนักงานอื่น 3', 'Other employee benefits 3', 1027, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ภาษีสรรพสามิต - ยาสูบ', 'Excise tax - tobacco', 1028, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ภาษีสรรพสามิต - เครื่องดื่มแอลกอฮอล์', 'Excise tax - alcoholic beverages', 1029, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ภาษีสรรพสามิต - เครื่องดื่มไม่มีแอลกอฮอล์', 'Excise tax - non-alcoholic beverages', 1030, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ค่าใช้จ่ายอื่น', 'Other expenses', 1033, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ค่าสิทธิ', 'Royalties', 1034, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ค่าซื้อสินค้าที่ประกาศกำหนด', 'Payments for listed products', 1035, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ค่าภาพยนตร์และสื่อที่ประกาศกำหนด', 'Payments for listed pictures', 1036, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ค่าใช้จ่ายอื่น 1037', 'Other expenses 1037', 1037, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ค่าใช้จ่ายเบ็ดเตล็ด', 'Miscellaneous expenses', 1038, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ผลประโยชน์พนักงานอื่น 4', 'Other employee benefits 4', 1039, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ค่าขนส่งและค่าโดยสาร', 'Transportation', 1040, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('อุปกรณ์คอมพิวเตอร์และ GPS', 'Computer and GPS equipment', 1041, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('ผลประโยชน์พนักงานอื่น 5', 'Other employee benefits 5', 1042, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('เครื่องคอมพิวเตอร์', 'Computers', 1043, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('เครื่องคอมพิวเตอร์และเครื่องจักรตามสัญญาเช่า', 'Leased computers and machinery', 1044, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('เครื่องจักรและโรงงาน', 'Plant and machinery', 1045, NULL, NULL, NULL, NULL, NULL, 1, 1, 0),
('อุปกรณ์อื่น', 'Other equipment', 1046, NULL, NULL, NULL, NULL, NULL, 1, 1, 0);

-- The shared roles the code names by id: 4 Administrator (MigrateRolePermission makes the old owner
-- roles 11 and 13 into it), 2 the role UserLogic gives a member it adds, and the roles of the older
-- permission model (11 advanced default, 12 other, 13 accountant), whose PermissionAdvance is "0".
-- MigrateRolePermission moves a user of an old role to the shared role with the same Permission and
-- an advanced permission string (indexed by ModulePermissionAdvance, as CompanyUser.Permission).
INSERT INTO "Role" ("Id", "Name", "IsShare", "Permission", "PermissionAdvance") VALUES
(2, 'Member', 1, 12, '00000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000'),
(4, 'Administrator', 1, 4, '11111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111'),
(11, 'Advance', 1, 11, '0'),
(12, 'Other', 1, 12, '0'),
(13, 'Accountant', 1, 13, '0');
