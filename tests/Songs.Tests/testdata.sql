-- Test data for the Songs server, loaded anew before each test
DELETE FROM postnumre; DELETE FROM kunder; DELETE FROM grupper; DELETE FROM KunderOgGrupper;
DELETE FROM PCnavne; DELETE FROM Changes; DELETE FROM sange;

INSERT INTO postnumre (ponr, bynavn) VALUES ('8000', 'Aarhus C'), ('8200', 'Aarhus N'), ('9000', 'Aalborg');

INSERT INTO kunder (kundeID, kundenavn, adresse, sted, postnr, kontaktperson, telefon, email, password, tilmeldt, lastpayment, isenabled, abonnementer, stamdatadato) VALUES
(1, 'Kirkekoret', 'Kirkevej 1', NULL, '8000', 'Anna Andersen', '11223344', 'kor@test.example', 'Hemmelig1', '2024-01-01', '2026-11-01', 1, 3, '2026-01-01'),
(2, 'Lukket Forening', 'Gaden 2', 'Byen', '9000', 'Bo Berg', '55667788', 'lukket@test.example', 'Hemmelig2', '2023-01-01', '2025-01-01', 0, 1, '2025-01-01');

INSERT INTO grupper (gruppeID, gruppenavn) VALUES (1, 'Salmer'), (2, 'Folkesange'), (3, 'Julesange');
-- Kirkekoret: groups 1 and 2 approved, group 3 not
INSERT INTO KunderOgGrupper (kundeID, gruppeID, approved) VALUES (1, 1, 1), (1, 2, 1), (2, 1, 1);
INSERT INTO PCnavne (kundeID, pcnavn, IsEnabled) VALUES (1, 'KONTOR', 1), (1, 'SALEN', 1), (2, 'BYEN', 1);

-- Group 1 holds more songs than one GetSongs batch
INSERT INTO sange (sangID, gruppeID, usbID, titel, filtype, bytes, tekst, tekst2, flip)
    SELECT seq, 1, seq, CONCAT('Salme ', seq), 'mp3', UNHEX(LPAD(HEX(seq), 4, '0')), 0x01, 0x02, 40 FROM seq_1_to_120;
INSERT INTO sange (sangID, gruppeID, usbID, titel, filtype, bytes, tekst, tekst2, tekst3, flip, flip2) VALUES
(201, 2, 0, 'Folkesang A', 'mp3', 0xA1A1, 0x0A, NULL, NULL, NULL, NULL),
(202, 2, 0, 'Folkesang B', 'mp3', 0xB2B2, 0x0B, 0x0C, 0x0D, 30, 60),
(301, 3, 0, 'Julesang', 'mp3', 0xC3C3, NULL, NULL, NULL, NULL, NULL);
