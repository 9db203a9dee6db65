-- Element database Data/KDME: where each media element lies in its pack file.
-- comp_flag 1: the bytes are LZMA data; 0: stored as they are.
CREATE TABLE IF NOT EXISTS Element(
    eid TEXT PRIMARY KEY,
    pack TEXT,
    type TEXT,
    offset INTEGER,
    length INTEGER,
    comp_flag INTEGER DEFAULT 0);
