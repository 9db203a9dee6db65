-- Client database Data/KidsReader: users, libraries and books.
-- Each user's book marks and book times live in the tables named by book_mark and book_time.
CREATE TABLE IF NOT EXISTS User(
    name TEXT PRIMARY KEY,
    advar TEXT DEFAULT '',
    scene TEXT DEFAULT '',
    pwd TEXT DEFAULT 'D41D8CD98F00B204E9800998ECF8427E',
    role TEXT DEFAULT '',
    role_name TEXT DEFAULT '',
    book_mark TEXT,
    book_time TEXT,
    last_login TEXT,
    volume INTEGER DEFAULT 1,
    music_margin TEXT DEFAULT '',
    music_volume REAL DEFAULT 0,
    TTSSpeecher_zh TEXT DEFAULT '',
    TTSSpeecher_en TEXT DEFAULT '',
    new_user INTEGER DEFAULT 1,
    ui_tts INTEGER DEFAULT 0,
    tts_rate INTEGER DEFAULT 0,
    tts_volume INTEGER DEFAULT 100);
CREATE TABLE IF NOT EXISTS Library(
    id INTEGER PRIMARY KEY,
    name TEXT,
    type TEXT,
    parent_id INTEGER DEFAULT -1,
    desc TEXT);
CREATE TABLE IF NOT EXISTS Books(
    sid INTEGER PRIMARY KEY,
    name TEXT,
    lib INTEGER);
