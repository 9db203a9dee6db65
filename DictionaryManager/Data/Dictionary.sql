-- Dictionary database Data/Dictionary: the list of dictionaries, irregular word forms and the
-- shared full dictionary (Detail as plain text).
CREATE TABLE IF NOT EXISTS Dictionary(
    id TEXT PRIMARY KEY,
    dict_name TEXT,
    lang_type INTEGER DEFAULT 0,
    author TEXT,
    desc TEXT,
    thumbnail0 TEXT,
    thumbnail1 TEXT,
    back_end TEXT,
    back_end_width INTEGER DEFAULT 0,
    back_end_height INTEGER DEFAULT 0,
    back_end_left INTEGER DEFAULT 0,
    back_end_top INTEGER DEFAULT 0,
    book_width INTEGER DEFAULT 0,
    book_height INTEGER DEFAULT 0);
CREATE TABLE IF NOT EXISTS IrregularWord(
    IrrWord TEXT,
    OrigWord TEXT);
CREATE TABLE IF NOT EXISTS FullDict(
    id INTEGER PRIMARY KEY,
    Lang TEXT,
    Detail TEXT);
