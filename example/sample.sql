-- database KidsReader KidsReader.sql
-- Passwords are MD5 hashes: teacher/admin (an administrator) and tom/tom.
INSERT INTO User(name,pwd,role,role_name,book_mark,book_time,tts_rate,tts_volume) VALUES
    ('teacher', '21232F297A57A5A743894A0E4A801FC3', '管理员', 'Ms. Lee', 'BMteacher', 'BTteacher', 0, 100),
    ('tom', '34B7DA764B21D298EF307D04D8152DC5', '读者', '', 'BMtom', 'BTtom', 0, 100);
INSERT INTO Library(id,name,type,parent_id,desc) VALUES
    (1, 'Stories', 'lib', -1, ''),
    (2, 'Fairy Tales', 'lib', 1, '');
INSERT INTO Books(sid,name,lib) VALUES (1, 'Cinderella', 2), (2, 'The Ugly Duckling', 2), (3, 'Fables', 1);
CREATE TABLE BMteacher(id INTEGER PRIMARY KEY,name,book_id INTEGER,page_idx INTEGER);
CREATE TABLE BTteacher(book INTEGER PRIMARY KEY,time1 TEXT, time2 TEXT,shell_type INTEGER DEFAULT 0, shell_position INTEGER DEFAULT -1,default_dict INTEGER DEFAULT 0);
INSERT INTO BTteacher(book,time1,time2) VALUES (1, '08:00', '20:00');
CREATE TABLE BMtom(id INTEGER PRIMARY KEY,name,book_id INTEGER,page_idx INTEGER);
CREATE TABLE BTtom(book INTEGER PRIMARY KEY,time1 TEXT, time2 TEXT,shell_type INTEGER DEFAULT 0, shell_position INTEGER DEFAULT -1,default_dict INTEGER DEFAULT 0);
-- database Dictionary Dictionary.sql
INSERT INTO Dictionary(id,dict_name,lang_type,author,desc) VALUES ('en', 'English', 0, '', 'A small English dictionary');
INSERT INTO IrregularWord(IrrWord,OrigWord) VALUES ('went', 'go'), ('children', 'child');
INSERT INTO FullDict(Lang,Detail) VALUES ('zebra', 'zebra: a wild horse with black and white stripes');
-- database en Dict.sql
-- Detail is LZMA data of the UTF-8 text: 5 property bytes, the 8-byte length, the stream.
INSERT INTO Dict(Lang,Detail) VALUES
    ('go', X'5D00001000250000000000000000339BC340335F13859BA6F0D36F6F314AA364A50E3B878475B521E319DB72E0A96819635AA03820'),
    ('child', X'5D000010001A0000000000000000319A0966E053C78310847831FAA80C8600FB7BC72EBD883EEC7F844A899600'),
    ('apple', X'5D000010002B0000000000000000309C2CD8662AEBA6AD2BA0E6A4CA1D3ECF285C0CE7C91AC2015B942D23337B3ADEB54D2E1FDC7CE51E99060ADBBC'),
    ('run', X'5D00001000190000000000000000391D49FCC565957E79DAFC6A674FF3FB5EB6D0AF6D71CD52BACA77A3BC00'),
    ('hope', X'5D00001000210000000000000000341BCA66E7BFBB45B11DB6C616C5E5631473D72E853D314125095F529C2F555F0F71B4'),
    ('city', X'5D00001000120000000000000000319A4AF081FD24F709A424D7AF0DA3E7DF6AD85C02F917');
