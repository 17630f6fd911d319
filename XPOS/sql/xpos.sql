-- The MySQL tables that Views/Rachunek reads and writes.
CREATE TABLE plu_ps_product (
  id_plu INT NOT NULL PRIMARY KEY,
  id_product INT,
  id_product_attribute INT,
  name VARCHAR(255),
  price DECIMAL(12,2),
  ean13 VARCHAR(13),
  rate_Symbol VARCHAR(10),
  rate DECIMAL(5,2),
  quantity INT,
  img VARCHAR(255)
);

CREATE TABLE rachunek (
  rach_ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  rachNRkasy VARCHAR(20),
  rachIDkasy VARCHAR(20),
  rachNRrach VARCHAR(20),
  rach_NRpoz INT,
  rach_PLU INT,
  rach_EAN VARCHAR(13),
  rach_NAZWA VARCHAR(255),
  rach_NAZWAskt VARCHAR(25),
  rach_ILOSC DECIMAL(12,3),
  rach_CENAbrutto DECIMAL(12,2),
  rach_WARTOSCbrutto DECIMAL(12,3),
  rach_VATsymbol VARCHAR(10),
  rach_VAT DECIMAL(5,2),
  rach_JMsymbol VARCHAR(10),
  rach_NIP VARCHAR(10),
  rach_PS_id_product INT,
  rach_PS_id_product_attribute INT,
  rach_STAN INT NOT NULL DEFAULT 0,
  rach_NieFisk INT,
  rach_FP VARCHAR(10)
);

CREATE TABLE numery (
  nr_id INT NOT NULL PRIMARY KEY,
  nr_nr INT NOT NULL
);

INSERT INTO numery (nr_id, nr_nr) VALUES (1, 0);
